/*
 * Puts one member editor behind a single Edit call. The editor is either a supplied delegate or a
 * DebugMember subclass that reflection creates for the given member, and that subclass's public
 * Edit method is then invoked reflectively.
 */
using System;
using System.Reflection;

public class CallRenderer
{
	public CallRenderer(CallRenderer.Renderer renderer)
	{
		this.RendererDelegate = renderer;
	}

	public CallRenderer(Type rendererType, MemberInfo member)
	{
		Debug.Assert(rendererType.IsSubclassOfRawGeneric(typeof(DebugMember<, >)), "oops!");
		this.RendererObject = Activator.CreateInstance(rendererType, new MemberInfo[]
		{
			member
		});
		this.EditMethod = rendererType.GetMethod("Edit", BindingFlags.Instance | BindingFlags.Public);
	}

	public bool Edit(object instance, MemberInfo member, ref object value)
	{
		if (this.RendererDelegate != null)
		{
			return this.RendererDelegate(instance, member, ref value);
		}
		object[] array = new object[]
		{
			instance,
			value
		};
		object result = this.EditMethod.Invoke(this.RendererObject, array);
		// Reflection writes the ref argument back into the args array, so the edited value has to
		// be copied out of slot 1.
		value = array[1];
		return (bool)result;
	}

	private CallRenderer.Renderer RendererDelegate;

	private object RendererObject;

	private MethodInfo EditMethod;

	public delegate bool Renderer(object instance, MemberInfo member, ref object value);
}
