/*
 * Builds a spline's signs from a SplineSignConfigs resource and keeps the list of trigger windows
 * that SplineSignUpdater checks each frame. Awake clears any existing children, then Create loads
 * the asset named by ResourceName. Create makes one child SplineSign per config and then calls
 * BuildTriggerList. Each trigger is a window from control point plus local fraction to that value
 * plus Duration. The class runs in edit mode too, so the inspector updates live.
 */
using System.Collections.Generic;
using UnityEngine;

public class SplineSignTrigger
{
    /// <summary>
    /// Start and end are in the same units as the car's position: segment index plus fraction.
    /// </summary>
    public float StartPoint;
    public float EndPoint;
    public SplineSign Sign;
}

// Allows the inspector to update in realtime
[ExecuteInEditMode]
[RequireComponent(typeof(SplineSignUpdater))]
public class SplineSignManager : MonoBehaviour, IHierarchyDecorator
{
    public string ResourceName;

    /// <summary>
    /// Guards Create against being run twice without a Destroy in between.
    /// </summary>
    private bool Created; // controls editor create/destroy
    private List<SplineSign> Signs = new List<SplineSign>(); // list of added signs
    private int Blank; // count of null signs in signs list
    private bool WasPlaying;

    public int Count { get { return Signs.Count - Blank; } }
    public List<SplineSignTrigger> Triggers { get; private set; }
    public CurvySpline Spline { get { return Updater == null ? null : Updater.Spline; } }
    public SplineSignUpdater Updater { get; private set; }

    private void Awake()
    {
        Updater = gameObject.GetComponent<SplineSignUpdater>();
        // Triggers must exist before Destroy runs, because Destroy calls Triggers.Clear.
        Triggers = new List<SplineSignTrigger>();

        // Destroy first removes children left from an earlier run, so signs are not duplicated
        // when Create rebuilds them.
        Destroy();
        Create();
    }

    private void Create()
    {
        if (Created)
        {
            Debug.LogError("Superfluous call to Create()");
            return;
        }
        Created = true;

        SplineSignConfigs configs = LoadConfigs();
        if( configs == null ){
            // If no asset is available, Create leaves Created true with no signs and an empty
            // trigger list.
            return;
        }
        foreach (var config in configs.Signs)
        {
            AddSign(config);
        }

        BuildTriggerList();
    }

    public SplineSignConfigs LoadConfigs()
    {
        // An empty ResourceName returns null silently, while a missing asset logs an error.
        if (string.IsNullOrEmpty(ResourceName))
        {
            return null;
        }

        var configs = Resources.Load<SplineSignConfigs>(ResourceName);
        if (configs == null)
        {
            Debug.LogError("Resources.Load<SplineSignConfigs>(\"{0}\") failed", ResourceName);
        }
        return configs;
    }

    private void Destroy()
    {
        Signs.Clear();
        Triggers.Clear();
        Blank = 0;

        while (transform.childCount > 0)
        {
            var child = transform.GetChild(0).gameObject;
            DestroyImmediate(child);
        }

        Created = false;
    }

    public void BuildTriggerList()
    {
        // Null entries are skipped. For example, control point 2, local 0.25 and Duration 1 give a
        // window from 2.25 to 3.25.
        Triggers = new List<SplineSignTrigger>();
        foreach (var sign in Signs)
        {
            if (sign != null)
            {
                float time = sign.TriggerControlPoint + sign.TriggerLocalF;
                Triggers.Add(new SplineSignTrigger
                {
                    StartPoint = time,
                    EndPoint = time + sign.Duration,
                    Sign = sign,
                });
            }
        }
    }

    public void AddSign(SplineSignConfig config)
    {
        // Adding a sign does not rebuild the triggers, so BuildTriggerList must follow, as Create
        // does.
        Signs.Add(CreateSign(config));
    }

    private SplineSign CreateSign(SplineSignConfig config)
    {
        GameObject child = new GameObject(config.Name);
        // Passing false keeps each sign's config position local to the manager.
        child.transform.SetParent(transform, false);

        var sign = child.AddComponent(typeof(SplineSign)) as SplineSign;
        sign.Initialise(this, config);

        return sign;
    }
}
