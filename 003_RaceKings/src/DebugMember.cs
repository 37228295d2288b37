/*
 * Base types for per-member debug views. The two-argument class holds the reflected member and
 * declares Show and Edit. The three-argument class routes both through protected overloads that
 * also receive per-object state, created lazily and stored by the object's hash code.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public abstract class DebugMember<TClass, TValue> where TClass : class
{
	public DebugMember(MemberInfo member)
	{
		this.Member = member;
	}

	static DebugMember()
	{
		// Built once per closed generic type, on its first use, as a copy of the current skin's
		// label style.
		DebugMember<TClass, TValue>.CentredLabel = new GUIStyle(GUI.skin.label);
	}

	protected static GUIStyle CentredLabel { get; private set; }

	protected MemberInfo Member { get; private set; }

	public abstract void Show(TClass instance, TValue value);

	public abstract bool Edit(TClass instance, ref TValue value);
}

public abstract class DebugMember<TClass, TData, TValue> : DebugMember<TClass, TValue> where TClass : class where TData : class
{
	public DebugMember(MemberInfo member) : base(member)
	{
		this.InstanceData = new Dictionary<int, TData>();
	}

	public sealed override void Show(TClass instance, TValue value)
	{
		this.Show(instance, this.GetData(instance, value), value);
	}

	public sealed override bool Edit(TClass instance, ref TValue value)
	{
		return this.Edit(instance, this.GetData(instance, value), ref value);
	}

	protected virtual void Show(TClass instance, TData data, TValue value)
	{
		GUILayout.Label(ValueUtils.ToString(value), new GUILayoutOption[0]);
	}

	protected abstract bool Edit(TClass instance, TData data, ref TValue value);

	protected abstract TData MakeData(TClass instance, TValue value);

	/// <summary>
	/// Creates state with MakeData on the first Show or Edit for an object and reuses it
	/// afterwards; objects with equal hash codes share one entry.
	/// </summary>
	private TData GetData(TClass instance, TValue value)
	{
		TData data = (TData)((object)null);
		int hashCode = instance.GetHashCode();
		if (!this.InstanceData.TryGetValue(hashCode, out data))
		{
			this.InstanceData[hashCode] = (data = this.MakeData(instance, value));
		}
		return data;
	}

	private Dictionary<int, TData> InstanceData;
}
