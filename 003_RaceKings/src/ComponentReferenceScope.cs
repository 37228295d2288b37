using System;

// Holds a reference to an object for the length of a using block (e.g. across a coroutine's yields).
public class ComponentReferenceScope : IDisposable
{
	private object Component;

	public ComponentReferenceScope(object component)
	{
		Component = component;
	}

	public void Dispose()
	{
		Component = null;
	}
}
