/*
 * Disposes every pushed item in reverse push order, popping each before disposing it.
 */
using System;
using System.Collections.Generic;

public class DisposableStack
: Stack<IDisposable>
, IDisposable
{
	public DisposableStack(IDisposable item) {
		Push(item);
	}

	public void Dispose() {
		while (Count > 0) {
			Pop().Dispose();
		}
	}
}
