#region Header
/**
 * WrapperFactory.cs
 *   Delegate definition for object wrappers that depend on
 *   an underlying JSON implementation
 **/
#endregion

using System;


namespace LitJson
{
    /// <summary>
    /// It takes no arguments, so any state a new wrapper needs must come from the factory itself.
    /// </summary>
    public delegate IJsonWrapper WrapperFactory ();
}
