/*
 * Decides which members of a type appear in the debug panel and whether each is editable.
 * GetDebuggableMembers scans public and non-public, static and instance members; a DebugView or
 * DebugEdit attribute on a member decides directly, otherwise the class flags add public fields
 * and properties. Each result pairs the member with true for editable, false for view-only.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

[AttributeUsage(AttributeTargets.Class)]
public class DebuggableClass
: Attribute
{
	const Topic LogTopic = Topic.Ignore;

	public DebugPanelFlags Flags;
	
	public DebuggableClass(DebugPanelFlags flags = DebugPanelFlags.None) {
		Flags = flags;
	}

	public IEnumerable<KeyValuePair<MemberInfo, bool>> GetDebuggableMembers(Type type) {
		var members = new List<KeyValuePair<MemberInfo, bool>>();
		
		var showAll = (Flags & DebugPanelFlags.ShowAllPublicFields) != 0;
		var editAll = (Flags & DebugPanelFlags.EditAllPublicFields) != 0;
		// When both view-all and edit-all are set, edit wins, so fields are listed as editable;
		// the same precedence applies to properties below.
		if (showAll && editAll) {
			Warn("Both ShowAllPublicFields and EditAllPublicFields are set on {0} - ignoring former", type.Name(true));
			showAll = false;
		}
		
		var showAllProps = (Flags & DebugPanelFlags.ShowAllPublicProperties) != 0;
		var editAllProps = (Flags & DebugPanelFlags.EditAllPublicProperties) != 0;
		if (showAllProps && editAllProps) {
			Warn("Both ShowAllPublicProperties and EditAllPublicProperties are set on {0} - ignoring former", type.Name(true));
			showAllProps = false;
		}
		
		var searchFlags = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.GetProperty;
		foreach (var member in type.GetMembers(searchFlags)) {
			var debugView = GetAttr<DebugView>(member);
			var debugEdit = GetAttr<DebugEdit>(member);
			// An explicit DebugEdit likewise overrides DebugView on the same member; attributed
			// members are listed even when private.
			if (debugView != null && debugEdit != null) {
				Warn("Both DebugView and DebugEdit attributes are set on {0}.{1} - ignoring former", type.Name(true), member.Name);
				debugView = null;
			}

			if (debugView != null || debugEdit != null) {
				members.Add(new KeyValuePair<MemberInfo, bool>(member, debugEdit != null));
			}
			else {
				switch (member.MemberType) {
					case MemberTypes.Field:
						if (showAll || editAll) {
							var field = member as FieldInfo;
							if (field.IsPublic) {
								members.Add(new KeyValuePair<MemberInfo, bool>(member, editAll));
							}
						}
						break;

					case MemberTypes.Property:
						var prop = (PropertyInfo)member;
						// Under EditAllPublicProperties a property needs both a public getter and
						// a public setter; one without a public setter is skipped entirely rather
						// than listed view-only.
						if (editAllProps) {
							var getMethod = prop.GetGetMethod();
							var setMethod = prop.GetSetMethod();
							if (getMethod != null && getMethod.IsPublic && setMethod != null && setMethod.IsPublic) {
								members.Add(new KeyValuePair<MemberInfo, bool>(member, true));
							}
						}
						else if (showAllProps) {
							var getter = prop.GetGetMethod();
							if (getter != null && getter.IsPublic) {
								members.Add(new KeyValuePair<MemberInfo, bool>(member, false));
							}
						}
						break;
				}
			}
		}

		if (members.Count == 0) {
			Info("Found no debuggable members in {0}!", type.Name(true));
		}
		else {
			// Each summary line reads "  [edit] signature" or "  [view] signature".
			Info("Found {0} in {1}:\n{2}", members.Count.Item("debuggable member"), type.Name(true), members.Map(item => {
				var kind = item.Value ? "edit" : "view";
				var info = MemberDescription.Signature(item.Key, false, false);
				return "  [{0}] {1}".Args(kind, info);
			})
				.Join("\n"));
		}
		
		return members;
	}

	/// <summary>
	/// Catches failures while reading attributes, logs them with the member signature and returns
	/// null, so one bad member counts as unattributed instead of aborting the scan.
	/// </summary>
	TAttr GetAttr<TAttr>(MemberInfo member) where TAttr : Attribute {
		try {
			return member.GetAttribute<TAttr>(true);
		}
		catch (Exception e) {
			Debug.LogException(e, "getting {0} attribute of {1}", typeof(TAttr).Name(true), MemberDescription.Signature(member, false, true));
			return null;
		}
	}

	static void Info(string format, params object[] args) {
	}

	static void Warn(string format, params object[] args) {
		Debug.LogWarning(LogTopic, format, args);
	}
}
