/*
 * Draws an IMGUI debug panel for debuggable types, using reflection to find their fields,
 * properties, buttons and hand-written GUI methods. ProbeType scans a type once into a ClassInfo,
 * which splits static entries from instance entries and resolves a static member that yields the
 * live objects; FindInstances refreshes that object list. During drawing, RenderClassInfo and
 * RenderDebuggableClassInfo walk the entries. DrawMemberEntry reads each value, MemberControls
 * chooses a per-member CallRenderer or a per-type TypeControl to edit it, and the result is
 * written back through reflection. Open subsections, open foldouts and the one pending delayed
 * edit are kept in the singleton's fields across frames. OnLoad must fill TypeControls and
 * MemberRenderers, and GuiInit must build the styles, before anything is drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

[PersistSubPath("Debug Panel")]
public class DebuggableClassRenderer : PersistentSingleton<DebuggableClassRenderer>
{
    /// <summary>
    /// Fixed width in pixels of the name column, so values line up across rows, subsection titles
    /// and Item rows.
    /// </summary>
    private const int ItemLabelWidth = 200;

    /// <summary>
    /// Shared styles that GuiInit builds on first use. BoldLabel still being null is the sign that
    /// they have not been built yet.
    /// </summary>
    private static GUIStyle BoldLabel;
    private static GUIStyle CentredLabel;
    private static GUIStyle RightLabel;
    private static GUIStyle ErrorLabel;
    private static GUIStyle DividerStyle;

    private const Topic LogTopic = Topic.DebugPanel;

    /// <summary>
    /// Reflection data gathered once per debuggable type by ProbeType. Entries and manual GUI
    /// methods are split by static versus instance, so a draw with a null instance uses the static
    /// lists and a draw with an object uses the instance lists.
    /// </summary>
    private class ClassInfo
    {
        /// <summary>
        /// Set from the StaticOnly flag of DebugPanelFlags. When true, instance entries and
        /// instance manual GUI methods are dropped as they are added, and FindInstances does
        /// nothing.
        /// </summary>
        public readonly bool StaticOnly;
        private List<Entry> StaticEntries;
        private List<Entry> InstanceEntries;

        private List<KeyValuePair<MethodInfo, DebugPanelManualGUI>> StaticManualGuiMethods;
        private List<KeyValuePair<MethodInfo, DebugPanelManualGUI>> InstanceManualGuiMethods;

        /// <summary>
        /// Static field or property whose value is either one instance of TargetType or an
        /// enumerable of instances. It stays null for static-only classes, and when
        /// GetInstanceMember finds no such member.
        /// </summary>
        public MemberInfo InstanceMember;

        public string OnSectionOpenDescription;
        /// <summary>
        /// Invoked by the panel outside this class when a whole section opens or closes. Only
        /// static methods are wrapped into these delegates; instance methods with the same
        /// attributes become OnFoldoutOpen/OnFoldoutClose instead.
        /// </summary>
        public Action OnSectionOpen;
        public string OnSectionCloseDescription;
        public Action OnSectionClose;

        /// <summary>
        /// Instance methods that RenderDebuggableClassInfo invokes on the drawn object when one of
        /// its manual GUI foldouts opens or closes.
        /// </summary>
        public MethodInfo OnFoldoutOpen;
        public MethodInfo OnFoldoutClose;

        public ClassInfo(System.Type targetType, bool staticOnly)
        {
            TargetType = targetType;
            StaticOnly = staticOnly;

            Instances = new List<object>();

            StaticEntries = new List<Entry>();
            InstanceEntries = new List<Entry>();

            StaticManualGuiMethods = new List<KeyValuePair<MethodInfo, DebugPanelManualGUI>>();
            InstanceManualGuiMethods = new List<KeyValuePair<MethodInfo, DebugPanelManualGUI>>();
        }

        public bool HasStaticInfo { get { return StaticEntries.Count > 0 || StaticManualGuiMethods.Count > 0; } }
        public bool HasInstanceInfo { get { return InstanceEntries.Count > 0 || InstanceManualGuiMethods.Count > 0; } }
        public List<object> Instances { get; private set; }
        public System.Type TargetType { get; private set; }

        /// <summary>
        /// Returns a summary label and a flag. The flag is true for static-only classes and for
        /// classes with any static info, and otherwise true only when at least one instance is
        /// known. Without an InstanceMember the label reads "??? instances", since the count cannot
        /// be trusted.
        /// </summary>
        public KeyValuePair<string, bool> GetInfo()
        {
            if (StaticOnly)
            {
                return new KeyValuePair<string, bool>("static", true);
            }

            var itemCount = Instances.Count;
            var instanceString = InstanceMember != null ? itemCount.Item("instance") : "??? instances";

            if (HasStaticInfo)
            {
                return new KeyValuePair<string, bool>("static & {0}".Args(instanceString), true);
            }

            return new KeyValuePair<string, bool>(instanceString, itemCount > 0);
        }

        public void AddEntry(MemberInfo member, bool editable, Attribute[] attributes)
        {
            AddEntry(new Entry(member, editable, attributes));
        }

        public void AddEntry(MemberInfo member, DebugButton debugButton)
        {
            AddEntry(new Entry(member, debugButton));
        }

        /// <summary>
        /// Hands out the live list, not a copy. Callers index it directly while drawing.
        /// </summary>
        public List<Entry> GetEntries(bool wantStatic)
        {
            return wantStatic ? StaticEntries : InstanceEntries;
        }

        /// <summary>
        /// Static methods are always kept. Instance methods are kept only for classes that can have
        /// instances; on a static-only class they are logged and discarded.
        /// </summary>
        public void AddManualGuiMethod(MethodInfo method, DebugPanelManualGUI attr)
        {
            if (method.IsStatic)
            {
                StaticManualGuiMethods.Add(new KeyValuePair<MethodInfo, DebugPanelManualGUI>(method, attr));
            }
            else if (StaticOnly)
            {
                Warn("Ignoring instance manual GUI method {0} for static-only debuggable class {1}", method.Name, TypeUtils.Name(TargetType, true));
            }
            else
            {
                InstanceManualGuiMethods.Add(new KeyValuePair<MethodInfo, DebugPanelManualGUI>(method, attr));
            }
        }

        public List<KeyValuePair<MethodInfo, DebugPanelManualGUI>> GetManualGuiMethods(bool wantStatic)
        {
            return wantStatic ? StaticManualGuiMethods : InstanceManualGuiMethods;
        }

        /// <summary>
        /// Refreshes Instances from InstanceMember, logging objects that appeared or disappeared
        /// since the last call. It reads the member with a null target, so InstanceMember must be
        /// static.
        /// </summary>
        public void FindInstances()
        {
            if (StaticOnly || InstanceMember == null)
            {
                return;
            }

            var targetInstance = InstanceMember.GetValue(null);
            // A null singleton or collection means every instance is gone, so the list is cleared.
            // The message is logged only when the list had something in it.
            if (targetInstance == null)
            {
                var itemCount = Instances.Count;
                if (itemCount > 0)
                {
                    Info("{0} of {1} got destroyed", itemCount.Item("instance"), TypeUtils.Name(TargetType, true));
                    Instances.Clear();
                }
                return;
            }

            var foundInstances = new List<object>();

            var instanceType = targetInstance.GetType();
            // The member's value counts as a single instance only when its runtime type is exactly
            // TargetType. Any other type must be an enumerable of TargetType or of one of its base
            // classes.
            if (instanceType == TargetType)
            {
                foundInstances.Add(targetInstance);
            }
            else
            {
                // Walks from TargetType up through its base classes looking for the first
                // IEnumerable<T> that the value implements. For example, a List<Car> field is
                // accepted for TargetType Car. If the value is a List<Vehicle> and Car derives
                // from Vehicle, the walk reaches Vehicle and enumerates every item.
                var type = TargetType;
                while (type != null)
                {
                    var iface = typeof(IEnumerable<>).MakeGenericType(type);
                    if (iface.IsAssignableFrom(instanceType))
                    {
                        // Calls GetEnumerator through reflection on the matching generic interface
                        // and drives the non-generic IEnumerator, so no item type has to be known
                        // here.
                        var get = (IEnumerator) iface.GetMethod("GetEnumerator").Invoke(targetInstance, null);
                        while (get.MoveNext())
                        {
                            var item = get.Current;
                            foundInstances.Add(item);
                        }
                        break;
                    }
                    else
                    {
                        type = type.BaseType;
                    }
                }

                // The loop ends with type null only when no base class matched, so the value was
                // neither an instance nor a usable collection. The warning is logged and Instances
                // ends up empty.
                if (type == null)
                {
                    Warn("Got bad type {0} when trying to find {1} instance(s)", TypeUtils.Name(instanceType, true), TypeUtils.Name(TargetType, true));
                }
            }

            // Builds a fresh list rather than editing the old one. Matched items are removed from
            // the old list as they are found, so whatever is left over afterwards is exactly the
            // set of instances that went away.
            var oldInstances = Instances;
            Instances = new List<object>();

            foreach (var instance in foundInstances)
            {
                Instances.Add(instance);

                // Contains and Remove compare with Equals, so an object whose Equals is overridden
                // can be matched to a different but equal object from the last scan.
                if (oldInstances.Contains(instance))
                {
                    oldInstances.Remove(instance);
                }
                else
                {
                    Info("Found new instance: {0}", ValueUtils.ToString(instance));
                }
            }

            foreach (var instance in oldInstances)
            {
                Info("Old instance went away: {0}", TypeUtils.Name(TargetType, true), ValueUtils.ToString(instance));
            }
        }

        /// <summary>
        /// Static members go to the static list whatever the class flags say. Instance members are
        /// silently dropped for static-only classes, unlike manual GUI methods, which log a
        /// warning.
        /// </summary>
        private void AddEntry(Entry entry)
        {
            if (MemberIsStatic(entry.MemberInfo))
            {
                StaticEntries.Add(entry);
            }
            else if (!StaticOnly)
            {
                InstanceEntries.Add(entry);
            }
        }
    }

    private enum EntryType { Member, Button }

    /// <summary>
    /// One row of the panel. It is either a readable member with an optional editor, or a method
    /// shown as a button.
    /// </summary>
    private class Entry
    {
        public EntryType        Type;

        public DebugButton      DebugButton;
        public MemberInfo   MemberInfo;
        /// <summary>
        /// The member's attributes minus DebugView and DebugEdit. DrawMemberEntry reads layout
        /// hints (Header, Space, Delayed) from this list, and the number controls read slider
        /// limits (Range, Slider) from it.
        /// </summary>
        public List<Attribute>  Attributes;

        /// <summary>
        /// Custom editor type taken from DebugEdit. When null, MemberControls falls back to the
        /// per-type controls.
        /// </summary>
        public Type             RendererType;
        public bool             Writeable;

        /// <summary>
        /// Per-entry state that a TypeControl keeps across frames through its ref parameter, such
        /// as the current step size of the number buttons. It starts out null, so each control
        /// supplies its own default.
        /// </summary>
        public object           Settings;

        /// <summary>
        /// DebugView is only a marker and is skipped. DebugEdit supplies RendererType, and when
        /// several are present the last one wins. Every other attribute is kept.
        /// </summary>
        public Entry(MemberInfo memberInfo, bool editable, Attribute[] attributes)
        {
            Type = EntryType.Member;
            MemberInfo = memberInfo;

            Attributes = new List<Attribute>();
            foreach (var attr in attributes)
            {
                if (attr is DebugView)
                {
                    continue;
                }
                else if (attr is DebugEdit)
                {
                    RendererType = (attr as DebugEdit).RendererType;
                }
                else
                {
                    Attributes.Add(attr);
                }
            }

            // Editing needs both the caller's permission and a member that can be set, so a
            // property with no setter is never writeable even if editable is true.
            Writeable = editable && MemberIsWritable(memberInfo);
        }

        public Entry(MemberInfo memberInfo, DebugButton debugButton)
        {
            Type = EntryType.Button;
            MemberInfo = memberInfo;
            DebugButton = debugButton;
        }

        /// <summary>
        /// Builds a new CallRenderer on every call, so MemberControls caches the result per member
        /// in MemberRenderers.
        /// </summary>
        public CallRenderer GetRenderer()
        {
            if (RendererType == null)
            {
                return null;
            }

            return new CallRenderer(RendererType, MemberInfo);
        }

        /// <summary>
        /// The declared type of the member. A method reports its return type. It is used to pick an
        /// editor when the value is null, and to tell whether the value is itself a debuggable
        /// class.
        /// </summary>
        public Type GetMemberType()
        {
            var memberType = MemberInfo.MemberType;
            switch (memberType)
            {
                case MemberTypes.Field:
                    return (MemberInfo as FieldInfo).FieldType;

                case MemberTypes.Property:
                    return (MemberInfo as PropertyInfo).PropertyType;

                case MemberTypes.Method:
                    return (MemberInfo as MethodInfo).ReturnType;

                default:
                    Error("Unsupported member type {0}", memberType);
                    return null;
            }
        }
    }

    /// <summary>
    /// Identifies one open foldout by the hash of its drawn object (0 for static ones) together
    /// with its method. The struct's default equality compares both fields, which is what HashSet
    /// lookups rely on.
    /// </summary>
    private struct FoldoutInstance
    {
        public int      InstanceHash;
        public MethodInfo   Method;

        public FoldoutInstance(int hash, MethodInfo method)
        {
            InstanceHash = hash;
            Method = method;
        }
    }

    /// <summary>
    /// Cache of editors per member. A null value is stored too, which records that the member has
    /// no custom editor.
    /// </summary>
    private Dictionary<MemberInfo, CallRenderer> MemberRenderers;

    private Dictionary<Type, TypeControl> TypeControls;

    /// <summary>
    /// The single member whose delayed edit is in progress, and the value shown for it until the
    /// mouse is released. Only one delayed edit can be pending across the whole panel.
    /// </summary>
    private Entry DelayedEntry;

    private object DelayedValue;

    private Dictionary<Type, ClassInfo> ClassInfos = 
        new Dictionary<Type, ClassInfo>();

    /// <summary>
    /// Hash codes of nested debuggable values that are currently expanded. Two values with the same
    /// hash code share one open state.
    /// </summary>
    private HashSet<int> OpenedSubclasses = 
        new HashSet<int>();

    private HashSet<FoldoutInstance> OpenedFoldouts =
        new HashSet<FoldoutInstance>();

    /// <summary>
    /// Draws an editor for a value boxed in obj, updates obj and settings through ref, and returns
    /// true when the value changed this frame.
    /// </summary>
    public delegate bool TypeControl(ref object obj, ref object settings, List<Attribute> attributes);

    /// <summary>
    /// Public wrapper that boxes the bool, calls the TypeControl version with no settings or
    /// attributes, and unboxes the result.
    /// </summary>
    public static bool RenderBoolField(ref bool value)
    {
        object objValue = value;
        object objDummy = null;
        var result = RenderBoolField(ref objValue, ref objDummy, null);
        value = (bool) objValue;
        return result;
    }

    private static bool RenderBoolField(ref object value, ref object settings, List<Attribute> attributes)
    {
        var oldValue = (bool) value;
        var newValue = GUILayout.Toggle(oldValue, string.Empty);
        value = newValue;
        return (oldValue != newValue);
    }

    /// <summary>
    /// Compares object references, so the result depends on whether TextField hands back the same
    /// string instance when nothing was typed.
    /// </summary>
    private static bool RenderStringField(ref object value, ref object settings, List<Attribute> attributes)
    {
        object oldValue = value;
        value = GUILayout.TextField(value as string);
        return (value != oldValue);
    }

    /// <summary>
    /// Typed wrapper over the boxed enum control. It returns false and leaves value untouched
    /// unless a button was clicked, because the boxed value is unboxed only on change.
    /// </summary>
    public static bool RenderEnumField<TEnum>(ref TEnum value)
        where TEnum: struct
    {
        object valueAsObject = value;
        object dummySettings = null;
        if (!RenderEnumField(ref valueAsObject, ref dummySettings, null))
        {
            return false;
        }

        value = (TEnum) valueAsObject;
        return true;
    }

    /// <summary>
    /// Draws one button per enum value and disables the button for the current value, so a click
    /// always selects a different value. The last button clicked in a frame decides the result.
    /// </summary>
    private static bool RenderEnumField(ref object value, ref object settings, List<Attribute> attributes)
    {
        var buttonClicked = false;

        var valueType = value.GetType();
        foreach (Enum name in EnumUtils.GetValues(valueType))
        {
            using (new GuiEnable(!value.Equals(name)))
            {
                if (GUILayout.Button(name.ToString()))
                {
                    value = name;
                    buttonClicked = true;
                }
            }
        }

        return buttonClicked;
    }

    /// <summary>
    /// The first Range or Slider attribute in the list turns the field into a slider with its
    /// limits. With no such attribute the field falls back to plus and minus buttons.
    /// </summary>
    private static bool RenderIntegerField(ref object obj, ref object settings, List<Attribute> attributes)
    {
        foreach (var attr in attributes)
        {
            var rangeAttr = attr as RangeAttribute;
            if (!(rangeAttr is object))
            {
                var customSlider = attr as SliderAttribute;
                if (customSlider is object)
                {
                    var value = (int) obj;
                    var clicked = RenderIntegerSlider(ref value, customSlider.min, customSlider.max);
                    obj = value;
                    return clicked;
                }

                continue;
            }

            {
                var value = (int) obj;
                var clicked = RenderIntegerSlider(ref value, rangeAttr.min, rangeAttr.max);
                obj = value;
                return clicked;
            }
        }

        return RenderIntegerButtons(ref obj, ref settings);
    }

    /// <summary>
    /// Plus and minus buttons move the value by a step kept in settings (default 1). The &lt;&lt;
    /// and &gt;&gt; buttons divide or multiply the step by 10, so it runs through 1, 10, 100 and so
    /// on up to 1,000,000,000. Changing the step does not count as a change to the value.
    /// </summary>
    private static bool RenderIntegerButtons(ref object obj, ref object settings)
    {
        var value = (int) obj;

        var buttonClicked = false;

        int increment = (int) (settings ?? 1);

        using (new GuiHorizontal())
        {
            using (new GuiEnable(value > int.MinValue))
            {
                if (GUILayout.Button("  -  ", GUILayout.Width(50)))
                {
                    // Clamps the step so the value never goes below int.MinValue. For example,
                    // with value int.MinValue+3 and step 10, -(int.MinValue - value) is 3, so only
                    // 3 is subtracted and the value lands on int.MinValue. A non-negative value
                    // minus a step of at most 1e9 cannot overflow, so no clamp is needed there.
                    var change = (value >= 0 ? increment : Math.Min(increment, -(int.MinValue - value)));
                    value -= change;
                    buttonClicked = true;
                }
            }

            GUILayout.Label(value.ToString("N0"), CentredLabel, GUILayout.MinWidth(150));

            using (new GuiEnable(value < int.MaxValue))
            {
                if (GUILayout.Button("  +  ", GUILayout.Width(50)))
                {
                    // Mirror of the minus case. With value int.MaxValue-2 and step 10 the step is
                    // cut to 2. A value of zero or below plus the step cannot overflow.
                    var change = (value <= 0 ? increment : Math.Min(increment, int.MaxValue - value));
                    value += change;
                    buttonClicked = true;
                }
            }

            GUILayout.Space(5);

            // Integer division would take a step of 1 down to 0, so << is disabled at 1. The >>
            // cap of 1e9 keeps the next step, 1e10, from overflowing an int.
            using (new GuiEnable(increment > 1))
            {
                if (GUILayout.Button("  <<  ", GUILayout.Width(50)))
                {
                    increment /= 10;
                    settings = increment;
                }
            }

            GUILayout.Label("±{0:N0}".Args(increment), CentredLabel, GUILayout.MinWidth(150));

            using (new GuiEnable(increment < 1000000000))
            {
                if (GUILayout.Button("  >>  ", GUILayout.Width(50)))
                {
                    increment *= 10;
                    settings = increment;
                }
            }

            GUILayout.FlexibleSpace();
        }

        obj = value;
        return buttonClicked;
    }

    /// <summary>
    /// The slider's float output is rounded to the nearest int. The label shows the value from
    /// before this frame's drag. Returns true, and writes value, only when the rounded result
    /// differs.
    /// </summary>
    public static bool RenderIntegerSlider(ref int value, float min, float max)
    {
        var newValue = 0;

        using (new GuiHorizontal())
        {
            using (new GuiVertical())
            {
                // Pushes the slider down inside its vertical group so it lines up with the label
                // next to it.
                GUILayout.Space(10);
                newValue = Mathf.RoundToInt(GUILayout.HorizontalSlider(value, min, max));
            }

            GUILayout.Label(value.ToString("N0"), RightLabel, GUILayout.Width(100));
        }

        if (newValue == value)
        {
            return false;
        }

        value = newValue;
        return true;
    }

    private static bool RenderFloatField(ref object obj, ref object settings, List<Attribute> attributes)
    {
        foreach (var attr in attributes)
        {
            var rangeAttr = attr as RangeAttribute;
            if (!(rangeAttr is object))
            {
                var customSlider = attr as SliderAttribute;
                if (customSlider is object)
                {
                    var value = (float) obj;
                    var clicked = RenderFloatSlider(ref value, customSlider.min, customSlider.max);
                    obj = value;
                    return clicked;
                }

                continue;
            }

            {
                var value = (float) obj;
                var clicked = RenderFloatSlider(ref value, rangeAttr.min, rangeAttr.max);
                obj = value;
                return clicked;
            }
        }

        return RenderFloatButtons(ref obj, ref settings);
    }

    /// <summary>
    /// Same layout as the integer buttons, but with no limits: the step starts at 1 and can be
    /// divided or multiplied by 10 without end, for example 1, 0.1, 0.01.
    /// </summary>
    private static bool RenderFloatButtons(ref object obj, ref object settings)
    {
        var value = (float) obj;

        var buttonClicked = false;

        float increment = (float) (settings ?? 1.0f);

        using (new GuiHorizontal())
        {
            if (GUILayout.Button("  -  ", GUILayout.Width(50)))
            {
                value -= increment;
                buttonClicked = true;
            }

            GUILayout.Label(value.ToString(), CentredLabel, GUILayout.ExpandWidth(true), GUILayout.MinWidth(100));

            if (GUILayout.Button("  +  ", GUILayout.Width(50)))
            {
                value += increment;
                buttonClicked = true;
            }

            GUILayout.Space(5);

            if (GUILayout.Button("  <<  ", GUILayout.Width(50)))
            {
                increment /= 10.0f;
                settings = increment;
            }

            GUILayout.Label(string.Format("+{0}", increment), CentredLabel, GUILayout.ExpandWidth(true), GUILayout.MinWidth(100));

            if (GUILayout.Button("  >>  ", GUILayout.Width(50)))
            {
                increment *= 10.0f;
                settings = increment;
            }

            GUILayout.FlexibleSpace();
        }

        obj = value;
        return buttonClicked;
    }

    /// <summary>
    /// Returns true only when the slider produced a different float. Any drag counts, so there is
    /// no rounding tolerance. The label shows the old value to three decimals.
    /// </summary>
    public static bool RenderFloatSlider(ref float value, float min, float max)
    {
        var newValue = 0.0f;

        using (new GuiHorizontal())
        {
            using (new GuiVertical())
            {
                GUILayout.Space(10);
                newValue = GUILayout.HorizontalSlider(value, min, max);
            }

            GUILayout.Label(value.ToString("F3"), RightLabel, GUILayout.Width(100));
        }

        if (newValue == value)
        {
            return false;
        }

        value = newValue;
        return true;
    }

    /// <summary>
    /// Double version of the float buttons. The step starts at 1.0 and has no limits, and the
    /// layout options are built once per call and reused for each button and label.
    /// </summary>
    private static bool RenderDoubleField(ref object obj, ref object settings, List<Attribute> attributes)
    {
        var value = (double) obj;

        var buttonClicked = false;

        var increment = (double) (settings ?? 1.0);

        var buttonStyle = GUILayout.Width(50);
        var labelStyle = new [] { GUILayout.ExpandWidth(true), GUILayout.MinWidth(100) };

        using (new GuiHorizontal())
        {
            if (GUILayout.Button("  -  ", buttonStyle))
            {
                value -= increment;
                buttonClicked = true;
            }

            GUILayout.Label(value.ToString(), CentredLabel, labelStyle);

            if (GUILayout.Button("  +  ", buttonStyle))
            {
                value += increment;
                buttonClicked = true;
            }

            GUILayout.Space(5);

            if (GUILayout.Button("  <<  ", buttonStyle))
            {
                increment /= 10.0;
                settings = increment;
            }

            GUILayout.Label(string.Format("+{0}", increment), CentredLabel, labelStyle);

            if (GUILayout.Button("  >>  ", buttonStyle))
            {
                increment *= 10.0;
                settings = increment;
            }

            GUILayout.FlexibleSpace();
        }

        obj = value;
        return buttonClicked;
    }

    /// <summary>
    /// Opens a horizontal row with a fixed-width name label and returns it, so the caller draws the
    /// value next to it and disposes the row with using to close it.
    /// </summary>
    public static GuiHorizontal Item(string name, GuiAlign alignment = GuiAlign.None)
    {
        var container = new GuiHorizontal(alignment);

        GUILayout.Label(name, GUILayout.Width(ItemLabelWidth));

        return container;
    }

    public static void ShowValue(string name, object value)
    {
        using (Item(name))
        {
            GUILayout.Label(ValueUtils.ToString(value));
        }
    }

    public static bool EditBool(string name, ref bool value)
    {
        bool result;
        using (Item(name))
        {
            result = RenderBoolField(ref value);
        }
        return result;
    }

    public static bool EditFloat(string name, ref float value, float min, float max)
    {
        bool result;
        using (Item(name))
        {
            result = RenderFloatSlider(ref value, min, max);
        }
        return result;
    }

    /// <summary>
    /// Looks up class info by the static type T, not the runtime type of instance, so a derived
    /// object passed as its base type is drawn as the base type.
    /// </summary>
    public static bool RenderObject<T>(T instance, bool recursive = true)
    {
        return Instance.RenderDebuggableClass(instance, typeof(T), recursive);
    }

    /// <summary>
    /// Draws the object as a collapsible subsection with the formatted title and an empty value
    /// caption, so its body appears only after the title is clicked.
    /// </summary>
    public static bool RenderObject<T>(T instance, string format, params object[] args)
    {
        return Instance.DrawSubclass(format.Args(args), string.Empty, instance, true);
    }

    public static bool RenderObject<T>(T instance, bool recursive, string format, params object[] args)
    {
        return Instance.DrawSubclass(format.Args(args), string.Empty, instance, recursive);
    }

    /// <summary>
    /// Adds or replaces the editor for an exact type. MemberControls also reaches it for subclasses
    /// of that type, unless a closer type has its own control.
    /// </summary>
    public static void AddTypeControl(Type type, TypeControl control)
    {
        Instance.TypeControls[type] = control;
    }

    /// <summary>
    /// Puts a hair space (U+200A) between characters to spread out the header text. For example,
    /// "ABC" becomes A, hair space, B, hair space, C.
    /// </summary>
    public static void DrawHeader(string text)
    {
        var chars = new List<char>();
        var len = text.Length;
        for (var i = 0; i < len; i++)
        {
            if (i > 0)
            {
                chars.Add('\u200A');
            }
            chars.Add(text[i]);
        }
        GUILayout.Label(new string(chars.ToArray()), BoldLabel);
    }

    /// <summary>
    /// A one-pixel-high box row whose side padding and margins are removed in GuiInit, so it reads
    /// as a full-width line.
    /// </summary>
    public static void DrawDivider()
    {
        using (new GuiHorizontal(DividerStyle, GUILayout.Height(1)))
        {
            GUILayout.FlexibleSpace();
        }
    }

    /// <summary>
    /// Replaces any cached renderer for the member. MemberControls checks this dictionary before
    /// the per-type controls, so a registered renderer takes priority.
    /// </summary>
    public static void RegisterMemberRenderer(MemberInfo member, CallRenderer.Renderer renderer)
    {
        Instance.MemberRenderers[member] = new CallRenderer(renderer);
    }

    // ======================================================================
    #region PersistentSingleton implementation

    protected override void OnLoad()
    {
        base.OnLoad();

        // Keys are matched exactly while MemberControls walks a value's base types. Every enum
        // reaches the Enum entry because an enum's base type is System.Enum. Subclasses of the
        // other listed types have no special handling.
        TypeControls = new Dictionary<Type, TypeControl>
        {
            { typeof(int),      RenderIntegerField },
            { typeof(float),    RenderFloatField },
            { typeof(double),   RenderDoubleField },
            { typeof(bool),     RenderBoolField },
            { typeof(string),   RenderStringField },
            { typeof(Enum),     RenderEnumField }
        };

        MemberRenderers = new Dictionary<MemberInfo, CallRenderer>();
    }

    private void Start()
    {
    }

    /// <summary>
    /// The Conditional attribute strips calls to this method unless the DEBUGPANEL symbol is
    /// defined. It probes every loaded type that carries DebuggableClass directly, with inherited
    /// attributes excluded, and Dictionary.Add throws if a type is probed twice.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUGPANEL")]
    private void InitialiseDebugPanel()
    {
        foreach (var assy in AppDomain.CurrentDomain.GetAssemblies())
        {
            foreach (var type in assy.GetTypes())
            {
                var attr = type.GetAttribute<DebuggableClass>(false);
                if (attr is object)
                {
                    ClassInfos.Add(type, ProbeType(type, attr));
                }
            }
        }
    }

    /// <summary>
    /// Builds the ClassInfo in four passes. First come the members the attribute lists, then
    /// DebugButton members declared on this type only, then methods marked with GUI, init or
    /// section attributes. Last come checks that warn about flags which do not fit what was found.
    /// </summary>
    private ClassInfo ProbeType(Type type, DebuggableClass attr)
    {
        var staticOnly = ((attr.Flags & DebugPanelFlags.StaticOnly) != 0);
        var classInfo = new ClassInfo(type, staticOnly);

        foreach (var members in attr.GetDebuggableMembers(type))
        {
            var member = members.Key;
            var writeable = members.Value;
            var attrs = member.GetAttributes<Attribute>(true);
            classInfo.AddEntry(member, writeable, attrs);
        }

        // DeclaredOnly limits buttons to members written on this type itself, while the method
        // pass below also sees inherited methods.
        var allMembers = type.GetMembers(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.InvokeMethod);
        foreach (var member in allMembers)
        {
            var buttons = member.GetAttributes<DebugButton>(true);
            foreach (var button in buttons)
            {
                if (button is object)
                {
                    classInfo.AddEntry(member, button);
                }
            }
        }

        var methods = type.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
        foreach (var method in methods)
        {
            var manualGui = method.GetAttribute<DebugPanelManualGUI>(true);
            if (manualGui is object)
            {
                classInfo.AddManualGuiMethod(method, manualGui);
            }

            // Static DebugPanelInit methods run right here during probing, once for each time the
            // type is probed.
            var attrInit = method.GetAttribute<DebugPanelInit>(true);
            if (attrInit is object)
            {
                if (method.IsStatic)
                {
                    Info("Calling init method: {0}", MemberDescription.Signature(method, false, true));
                    method.Invoke(null, null);
                }
                else
                {
                    Error("Invalid use of DebugPanelInit attribute on an instance method:\n  {0}", MemberDescription.Signature(method, false, true));
                }
            }

            var attrSectionOpen = method.GetAttribute<DebugPanelSectionOpen>(true);
            if (attrSectionOpen is object)
            {
                // A static method becomes a section-wide callback wrapped in a delegate. An
                // instance method becomes the per-object foldout callback instead. If several
                // methods carry the attribute, the last one found wins.
                var desc = MemberDescription.Signature(method, false, true);
                if (method.IsStatic)
                {
                    var capture = method;
                    Info("OnSectionOpen => {0}", desc);
                    classInfo.OnSectionOpenDescription = desc;
                    classInfo.OnSectionOpen = delegate { capture.Invoke(null, null); };
                }
                else
                {
                    Info("OnFoldoutOpen => {0}", desc);
                    classInfo.OnFoldoutOpen = method;
                }
            }

            var attrSectionClose = method.GetAttribute<DebugPanelSectionClose>(true);
            if (attrSectionClose is object)
            {
                var desc = MemberDescription.Signature(method, false, true);
                if (method.IsStatic)
                {
                    var capture = method;
                    Info("OnSectionClose => {0}", desc);
                    classInfo.OnSectionCloseDescription = desc;
                    classInfo.OnSectionClose = delegate { capture.Invoke(null, null); };
                }
                else
                {
                    Info("OnFoldoutClose => {0}", desc);
                    classInfo.OnFoldoutClose = method;
                }
            }
        }

        if (staticOnly)
        {
            if (!classInfo.HasStaticInfo)
            {
                Warn("No static information to display for static-only debuggable class {0}", type);
            }
            if (classInfo.HasInstanceInfo)
            {
                Warn("Debuggable class {0} has instance infomation but is marked as static-only", type);
            }
        }
        else if (classInfo.HasInstanceInfo)
        {
            // Only classes with instance entries need a way to find instances. With no such member
            // the class still shows its static part, and RenderClassInfo prints an error in place
            // of the instances.
            classInfo.InstanceMember = GetInstanceMember(type);
            if (!(classInfo.InstanceMember is object))
            {
                if (classInfo.HasStaticInfo)
                {
                    Warn("Don't know how to find instances of {0}", type);
                }
            }
        }
        else
        {
            if (classInfo.HasStaticInfo)
            {
                Warn("Nothing to display for instances of debuggable class {0} - should be marked static-only", type);
            }
            else
            {
                Warn("Nothing to display at all for debuggable class {0} - shouldn't be marked as debuggable", type);
            }
        }

        return classInfo;
    }

    /// <summary>
    /// Tries the known singleton bases first, using their public static Instance or Get property,
    /// which may be declared on the base. Otherwise it takes the first static member that carries
    /// DebugPanelClassInstance. Returns null when none applies.
    /// </summary>
    private MemberInfo GetInstanceMember(Type type)
    {
        if (GenericIsSubclassOf(type, typeof(SingletonBehaviour<>)) ||
            GenericIsSubclassOf(type, typeof(SimpleSingleton<>)))
        {
            return type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
        }

        if (GenericIsSubclassOf(type, typeof(HutchSingleton<>)))
        {
            return type.GetProperty("Get", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
        }

        var members = type.GetMembers(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy);
        foreach (var member in members)
        {
            var attr = member.GetAttribute<DebugPanelClassInstance>(true);
            if (attr is object)
            {
                return member;
            }
        }

        return null;
    }

    #endregion
    // ======================================================================
    #region Rendering

    private void RenderClassInfo(ClassInfo classInfo)
    {
        GuiInit();

        RenderDebuggableClassInfo(null, classInfo);

        if (classInfo.StaticOnly)
        {
            return;
        }

        // Tracks whether anything has been drawn yet, so that dividers only separate blocks and
        // never lead the section.
        var rendered = classInfo.HasStaticInfo;

        if (classInfo.InstanceMember == null)
        {
            if (rendered)
            {
                DrawDivider();
            }
            GUILayout.Label("ERROR: Don't know how to find {0} instances".Args(TypeUtils.Name(classInfo.TargetType, true)), ErrorLabel);
        }
        else
        {
            foreach (var instance in classInfo.Instances)
            {
                if (rendered)
                {
                    DrawDivider();
                }
                RenderDebuggableClassInfo(instance, classInfo);
                rendered = true;
            }
        }
    }

    /// <summary>
    /// A constructed generic type such as Pool&lt;Car&gt; is probed on first use when its generic
    /// definition was registered, then cached under the constructed type. Returns whether any
    /// nested section changed or a button ran.
    /// </summary>
    private bool RenderDebuggableClass(object instance, System.Type classType, bool recursive)
    {
        var openChanged = false;

        ClassInfo classInfo = null;
        if (classType.IsGenericType)
        {
            var targetType = classType.GetGenericTypeDefinition();
            if (ClassInfos.ContainsKey(targetType) && !ClassInfos.TryGetValue(classType, out classInfo))
            {
                Info("Got info for generic definition type {0}, now probing actual type {1}", TypeUtils.Name(targetType, true), TypeUtils.Name(classType, true));
                var attr = classType.GetAttribute<DebuggableClass>(false);
                ClassInfos[classType] = classInfo = ProbeType(classType, attr);
            }
        }
        else
        {
            ClassInfos.TryGetValue(classType, out classInfo);
        }

        if (classInfo == null)
        {
            GUILayout.Label("Could not find class information for {0}".Args(TypeUtils.Name(classType, true)), ErrorLabel);
        }
        else
        {
            openChanged = RenderDebuggableClassInfo(instance, classInfo, recursive);
        }

        return openChanged;
    }

    /// <summary>
    /// Builds the styles from GUI.skin the first time it is called. Unity only allows GUI.skin
    /// inside OnGUI, which is why this runs while drawing.
    /// </summary>
    private void GuiInit()
    {
        if (BoldLabel != null)
        {
            return;
        }

        BoldLabel = new GUIStyle(GUI.skin.label);
        BoldLabel.fontStyle = FontStyle.Bold;

        CentredLabel = new GUIStyle(GUI.skin.label);
        CentredLabel.alignment = TextAnchor.MiddleCenter;

        RightLabel = new GUIStyle(GUI.skin.label);
        RightLabel.alignment = TextAnchor.MiddleRight;

        ErrorLabel = new GUIStyle(GUI.skin.label);
        ErrorLabel.normal.textColor = new Color(0.75f, 0, 0);

        DividerStyle = new GUIStyle(GUI.skin.box);
        var padding = DividerStyle.padding;
        padding.left = 0;
        padding.right = 0;
        DividerStyle.padding = padding;
        var margin = DividerStyle.margin;
        margin.left = 0;
        margin.right = 0;
        DividerStyle.margin = margin;
    }

    /// <summary>
    /// A null instance selects the static lists. Returns true when a button ran, a member changed,
    /// or a nested subsection's contents changed. Manual GUI methods do not affect the result.
    /// </summary>
    private bool RenderDebuggableClassInfo(object instance, ClassInfo classInfo, bool recursive = true)
    {
        var openChanged = false;

        var entries = classInfo.GetEntries(instance == null);

        var entriesRendered = 0;
        // entriesRendered goes up on every pass of the loop, skipped entries included, so after
        // the loop it equals entries.Count.
        for (var i = 0; i < entries.Count; ++i, ++entriesRendered)
        {
            var entry = entries[i];

            switch (entry.Type)
            {
            case EntryType.Member:
                // When not drawing recursively, read-only members whose type is itself debuggable
                // are skipped, because they would only appear as nested subsections. Editable
                // members are still shown.
                if (recursive || entry.Writeable || !ClassInfos.ContainsKey(entry.GetMemberType()))
                {
                    openChanged |= DrawMemberEntry(entry, instance);
                }
                break;

            case EntryType.Button:
                openChanged |= DrawButtonEntry(entry, instance);
                break;

            default:
                Error("Unknown entry type {0}", entry.Type);
                break;
            }
        }

        var methods = classInfo.GetManualGuiMethods(instance == null);
        var methodsCount = methods.Count;
        for (var i = 0; i < methodsCount; ++i)
        {
            // The first manual GUI method gets a divider only when entries came before it. Every
            // later method always gets one.
            if (i > 0 || entriesRendered > 0)
            {
                DrawDivider();
            }

            var method = methods[i];
            var info = method.Key;
            var mgui = method.Value;
            if (mgui.Foldout)
            {
                var instanceHash = instance != null ? instance.GetHashCode() : 0;
                var foldout = new FoldoutInstance(instanceHash, info);
                var open = OpenedFoldouts.Contains(foldout);

                // DrawFoldoutControl returns the new open state. Add returns true only on the
                // closed-to-open change, so OnFoldoutOpen runs once per opening, while the GUI
                // method runs on every frame the foldout is open.
                if (DrawFoldoutControl(mgui.Title, open))
                {
                    if (OpenedFoldouts.Add(foldout) && classInfo.OnFoldoutOpen != null)
                    {
                        classInfo.OnFoldoutOpen.Invoke(instance, null);
                    }

                    info.Invoke(instance, null);
                }
                else if (OpenedFoldouts.Remove(foldout) && classInfo.OnFoldoutClose != null)
                {
                    classInfo.OnFoldoutClose.Invoke(instance, null);
                }
            }
            else
            {
                info.Invoke(instance, null);
            }
        }

        return openChanged;
    }

    /// <summary>
    /// Clicking the title flips the state. The close style is used while open and the open style
    /// while closed.
    /// </summary>
    private bool DrawFoldoutControl(string title, bool open)
    {
        if (GUILayout.Button(title, open ? DebugPanel.CloseButtonStyle : DebugPanel.OpenButtonStyle))
        {
            open = !open;
        }
        return open;
    }

    /// <summary>
    /// A button whose member is not a method is drawn disabled. A click invokes the method with the
    /// attribute's fixed arguments and returns true.
    /// </summary>
    private bool DrawButtonEntry(Entry entry, object instance)
    {
        var method = entry.MemberInfo as MethodInfo;

        using (new GuiEnable(method != null))
        {
            if (GUILayout.Button(entry.DebugButton.Name) && method != null)
            {
                method.Invoke(instance, entry.DebugButton.Parameters);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Applies layout attributes, reads the member's value, draws an editor if the entry is
    /// writeable or otherwise a subsection or a read-only label, and writes back changes. For a
    /// Delayed member the write-back waits until the mouse is released.
    /// </summary>
    private bool DrawMemberEntry(Entry entry, object instance)
    {
        var delayed = false;

        foreach (var attr in entry.Attributes)
        {
            if (attr is DelayedAttribute)
            {
                delayed = true;
            }
            else if (attr is HeaderAttribute)
            {
                GUILayout.Space(10);
                DrawHeader((attr as HeaderAttribute).header);
            }
            else if (attr is DebugHeader)
            {
                GUILayout.Space(10);
                DrawHeader((attr as DebugHeader).Text);
            }
            else if (attr is SpaceAttribute)
            {
                GUILayout.Space((attr as SpaceAttribute).height);
            }
        }

        var memberInfo = entry.MemberInfo;
        var value = memberInfo.GetValue(instance);

        // Captured before any control draws, because controls that handle the mouse mark the event
        // as Used. The check at the end needs the original type of the event.
        var eventType = Event.current.type;

        // While a delayed drag is in progress, the pending value is shown in place of the stored
        // one.
        if (delayed && (entry == DelayedEntry))
        {
            value = DelayedValue;
        }

        var changed = false;

        using (new GuiHorizontal())
        {
            var memberType = entry.GetMemberType();
            var controlDrawn = false;

            if (entry.Writeable)
            {
                GUILayout.Label(memberInfo.Name, GUILayout.Width(ItemLabelWidth));

                changed = MemberControls(instance, entry, ref value);
                controlDrawn = true;
            }

            // Changes to the entry being held go only into DelayedValue and are not reported as
            // changed. Every other change is written to the member at once.
            if (changed)
            {
                if (entry == DelayedEntry)
                {
                    DelayedValue = value;
                    changed = false;
                }
                else
                {
                    memberInfo.SetValue(instance, value);
                }
            }

            if (!controlDrawn)
            {
                // Non-null values of a debuggable declared type become a collapsible subsection
                // captioned with their runtime type and eight-hex-digit hash code. Null values and
                // other types are shown as plain text.
                if (value != null && ClassInfos.ContainsKey(memberType))
                {
                    var valueString = "{0} 0x{1:X8}".Args(value.GetType(), value.GetHashCode());
                    changed |= DrawSubclass(memberInfo.Name, valueString, value, true);
                }
                else
                {
                    GUILayout.Label(memberInfo.Name, GUILayout.Width(ItemLabelWidth));
                    GUILayout.Label(ValueUtils.ToString(value));
                    GUILayout.FlexibleSpace();
                }
            }
        }

        // When a control consumed a MouseDown, this entry becomes the delayed one and its value is
        // stored. When it consumed the MouseUp, the stored value is written back once and reported
        // as a change.
        if (delayed && Event.current.type == EventType.Used)
        {
            if (eventType == EventType.MouseDown)
            {
                DelayedEntry = entry;
                DelayedValue = value;
            }
            else if (eventType == EventType.MouseUp)
            {
                DelayedEntry = null;
                memberInfo.SetValue(instance, value);
                changed = true;
            }
        }

        return changed;
    }

    /// <summary>
    /// Order of choice: a cached or registered CallRenderer, then an Entry's DebugEdit renderer,
    /// then the first TypeControl found walking from the value's type up its base types. If none
    /// matches, an error label is shown and no change is reported.
    /// </summary>
    private bool MemberControls(object instance, Entry entry, ref object value)
    {
        var memberInfo = entry.MemberInfo;

        CallRenderer callRenderer = null;
        if (!MemberRenderers.TryGetValue(memberInfo, out callRenderer))
        {
            MemberRenderers[memberInfo] = callRenderer = entry.GetRenderer();
        }
        if (callRenderer is object)
        {
            return callRenderer.Edit(instance, memberInfo, ref value);
        }

        // The runtime type is used when there is a value, so a subclass stored in a base-typed
        // field gets its own control. With a null value the declared member type is used.
        var valueType = value != null ? value.GetType() : entry.GetMemberType();
        for (var t = valueType; t != null; t = t.BaseType)
        {
            TypeControl control = null;
            if (TypeControls.TryGetValue(t, out control))
            {
                return control(ref value, ref entry.Settings, entry.Attributes);
            }
        }

        GUILayout.Label("Don't know how to edit {0} value!".Args(valueType), ErrorLabel);

        return false;
    }

    /// <summary>
    /// Expanded values draw a title bar, where either button collapses them, followed by their
    /// debuggable contents. Collapsed values draw only the title, where either button expands them.
    /// Toggling alone does not count as a change in the return value.
    /// </summary>
    private bool DrawSubclass(string name, string valueString, object value, bool recursive)
    {
        var openChanged = false;

        if (OpenedSubclasses.Contains(value.GetHashCode()))
        {
            using (new GuiVertical(DebugPanel.CloseButtonStyle))
            {
                using (new GuiHorizontal())
                {
                    var closed = false;
                    closed |= GUILayout.Button(name, DebugPanel.TitleStyle, GUILayout.Width(ItemLabelWidth));
                    closed |= GUILayout.Button(valueString, DebugPanel.TitleStyle, GUILayout.ExpandWidth(true));
                    if (closed)
                    {
                        OpenedSubclasses.Remove(value.GetHashCode());
                    }
                }

                // Still draws the contents in the frame the title was clicked to close; the
                // section disappears from the next frame on.
                openChanged = RenderDebuggableClass(value, value.GetType(), recursive);
            }
        }
        else
        {
            using (new GuiHorizontal(DebugPanel.OpenButtonStyle))
            {
                var open = false;
                open |= GUILayout.Button(name, DebugPanel.TitleStyle, GUILayout.Width(ItemLabelWidth));
                open |= GUILayout.Button(valueString, DebugPanel.TitleStyle, GUILayout.ExpandWidth(true));
                if (open)
                {
                    OpenedSubclasses.Add(value.GetHashCode());
                }
            }
        }

        return openChanged;
    }

    #endregion
    // ======================================================================
    #region Reflection

    private static bool MemberIsStatic(MemberInfo member)
    {
        if (member is FieldInfo)
        {
            return (member as FieldInfo).IsStatic;
        }
        else if (member is PropertyInfo)
        {
            var property = member as PropertyInfo;
            var getter = property.GetGetMethod(true);
            var setter = property.GetSetMethod(true);
            return getter is object ? getter.IsStatic : setter.IsStatic;
        }
        else if (member is MethodInfo)
        {
            return (member as MethodInfo).IsStatic;
        }

        Error("Unsupported member info type {0}", member.GetType());
        return false;
    }

    /// <summary>
    /// Only const fields count as unwritable among fields, so readonly fields are treated as
    /// writable. Properties need a setter, and methods are never writable.
    /// </summary>
    private static bool MemberIsWritable(MemberInfo member)
    {
        if (member is FieldInfo)
        {
            return !(member as FieldInfo).IsLiteral;
        }
        else if (member is PropertyInfo)
        {
            return (member as PropertyInfo).CanWrite;
        }
        else if (member is MethodInfo)
        {
            return false;
        }

        Error("Unsupported member info type {0}", member.GetType());
        return false;
    }

    /// <summary>
    /// Walks the type and its base classes, comparing generic types by their open definition and
    /// other types directly, and stops at object. For example, Garage :
    /// SingletonBehaviour&lt;Garage&gt; matches typeof(SingletonBehaviour&lt;&gt;).
    /// </summary>
    private static bool GenericIsSubclassOf(Type subclass, Type target)
    {
        while (subclass is object && subclass != typeof(object))
        {
            if (subclass.IsGenericType)
            {
                if (subclass.GetGenericTypeDefinition() == target)
                {
                    return true;
                }
            }
            else if (subclass == target)
            {
                return true;
            }

            subclass = subclass.BaseType;
        }

        return false;
    }

    #endregion
    // ======================================================================
    #region Debugging

    private static void Info(string format, params object[] args)
    {
    }

    private static void Warn(string format, params object[] args)
    {
        Debug.LogWarning(LogTopic, format.Args(args));
    }

    private static void Error(string format, params object[] args)
    {
        Debug.LogError(LogTopic, format.Args(args));
    }

    #endregion
}
