/*
 * Records a car's audio calls to a binary .cea file and plays them back. Whichever stream opens
 * first sets the mode. Init creates a timestamped file under AudioRecordings and writes
 * FileVersion and an InitEvent; after that, each UpdateState, SetCarSpeed and SetWheelSpin call
 * and each frame's sound-object pose are appended as events before the base behaviour runs. If no
 * recording has begun, Start opens RecordingFileName instead, checks the version and reads the
 * first event. Update then applies events in file order until one is not yet due. Replayed calls
 * go through the same overrides, which write nothing because SaveStream stays null.
 */
using UnityEngine;
using System.Runtime.Serialization;
using System.IO;

public class RecordingCarAudio : CarAudio
{
	[SerializeField]
    private string RecordingFileName = "audio.cea";
    /// <summary>
    /// Written as the first object of every recording and checked by Start against the file being
    /// replayed.
    /// </summary>
    public const int FileVersion = 2;
	
	/// <summary>
	/// Holds Time.timeSinceLevelLoad at the moment recording or replay began; event times on both
	/// sides are measured from it, so the two timelines line up.
	/// </summary>
	private float StartTime;
	
	private IFormatter Formatter;
	private Stream SaveStream;
	
	private Stream LoadStream;
	private AudioEvent LoadedEvent;
	
	
	[System.Serializable]
    abstract class AudioEvent
    {
        /// <summary>
        /// Returns true when the event is finished and the next one may be read, or false to stop
        /// replay for this frame and retry the same event next frame.
        /// </summary>
        public abstract bool Apply(RecordingCarAudio audio, float time);
    }
    [System.Serializable]
    class InitEvent : AudioEvent
    {
        public InitEvent(string prefab, float[] gears, float[] speeds)
        {
            this.enginePrefabName = prefab;
            this.gearDurations = gears;
            this.gearSpeeds = speeds;
        }

        public override bool Apply(RecordingCarAudio audio, float time)
        {
            if (!this.applied)
            {
                // Calls back into the overridden Init. Because LoadStream is already open, that
                // call skips creating a recording and runs only the base Init, with this
                // component's parent transform.
                audio.Init(SFX.Car.Engine_Dry, this.enginePrefabName, this.enginePrefabName + "_Dry", audio.transform.parent, this.gearDurations, this.gearSpeeds, true);
                this.applied = true;
                // Returning false the first time ends this frame's replay loop, so the engine is
                // set up one frame before the following events; the retry next frame returns true.
                return false;
            }
            return true;
        }
        
        public string enginePrefabName;
        
        private bool applied = false;
        
        private float[] gearDurations;
        private float[] gearSpeeds;
    }
    [System.Serializable]
    class UpdateStateEvent : AudioEvent
    {
        public UpdateStateEvent(CarAudio.eState state)
        {
            this.State = state;
        }

        public override bool Apply(RecordingCarAudio audio, float time)
        {
            audio.UpdateState(this.State);
            return true;
        }
        
        private CarAudio.eState State;
    }
    [System.Serializable]
    class CarSpeedEvent : AudioEvent
    {
        public CarSpeedEvent(float speed)
        {
            this.Speed = speed;
        }

        public override bool Apply(RecordingCarAudio audio, float time)
        {
            audio.SetCarSpeed(this.Speed);
            return true;
        }
        
        private float Speed;
    }
    [System.Serializable]
    class WheelSpinEvent : AudioEvent
    {
        public WheelSpinEvent(bool spin)
        {
            this.Spin = spin;
        }

        public override bool Apply(RecordingCarAudio audio, float time)
        {
            audio.SetWheelSpin(this.Spin);
            return true;
        }
        
        private bool Spin;
    }
    [System.Serializable]
    class UpdateEvent : AudioEvent
    {
        public float PX, PY, PZ;
        public float RW, RX, RY, RZ;
        
        public float FrameTime;

        public UpdateEvent(Transform transform, float time)
        {
            this.PX = transform.position.x;
            this.PY = transform.position.y;
            this.PZ = transform.position.z;
            this.RW = transform.rotation.w;
            this.RX = transform.rotation.x;
            this.RY = transform.rotation.y;
            this.RZ = transform.rotation.z;
            this.FrameTime = time;
        }

        public override bool Apply(RecordingCarAudio audio, float time)
        {
            // Example: with FrameTime 2.5, replay at elapsed 2.4 returns false and the event
            // waits; at 2.51 it is applied and Update reads the next one.
            if (time < this.FrameTime)
            {
                return false;
            }
            
            // Replay moves this component's parent, the same transform InitEvent passes to Init as
            // the parent.
            audio.transform.parent.position = new Vector3(this.PX, this.PY, this.PZ);
            audio.transform.parent.rotation = new Quaternion(this.RX, this.RY, this.RZ, this.RW);
            return true;
        }
    }

    /// <summary>
    /// Used while reading. A type named in the stream is accepted only if it resolves and is
    /// primitive, CarAudio.eState or an AudioEvent subclass. Anything else throws
    /// SerializationException, which ends replay when it happens inside Update's loop and is not
    /// caught in Start.
    /// </summary>
    sealed class EventBinder : SerializationBinder
    {
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            System.Type type = System.Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !(type.IsPrimitive || type == typeof(CarAudio.eState) || typeof(AudioEvent).IsAssignableFrom(type)))
            {
                throw new SerializationException("Unexpected type in .cea file: " + typeName);
            }
            return type;
        }
    }
    
    protected void Start()
    {
        // Skipped when Init has already opened a recording, so the two modes do not overlap.
        if (this.SaveStream == null)
        {
            this.Formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            this.Formatter.Binder = new EventBinder();
	        this.LoadStream = new FileStream(string.Format("AudioRecordings/{0}", this.RecordingFileName), FileMode.Open, FileAccess.Read);
            this.StartTime = Time.timeSinceLevelLoad;
            Debug.AssertEqual((int)this.Formatter.Deserialize(this.LoadStream), FileVersion, ".cea file versions do not match!");
            this.LoadedEvent = (AudioEvent)this.Formatter.Deserialize(this.LoadStream);
        }
    }
    
    protected void OnDestroy()
    {
        if (this.SaveStream != null)
        {
            this.SaveStream.Close();
        }
    }

    public override void Init(SFX.Car fabricEvent, string engineSettingsPrefabName, string engineSamplePrefabName, Transform parent, float[] gearDurations, float[] gearSpeeds, bool humanPlayer)
    {
        // A recording begins only if replay has not opened a file; during replay, InitEvent's call
        // into Init reaches this point and only the base Init runs.
        if(this.LoadStream == null)
        {
            this.Formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            //Get values for file name
            string carName = ProfileManager.PlayerProfile.GetActiveCar().CarInstance.Item.ShortName;
            string raceName = RaceEventManager.CurrentRaceEventBase.EventName;
            string date = System.DateTime.Now.ToString("yy-MM-dd_hh-mm-ss");

            //Format .cea file name
            string filePath = string.Format("AudioRecordings/{0}_{1}_{2}.cea", raceName, carName, date);

            //Create directory and file and write file version
            Directory.CreateDirectory("AudioRecordings");
            this.SaveStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            this.Formatter.Serialize(this.SaveStream, FileVersion);

            this.StartTime = Time.timeSinceLevelLoad;

            this.Formatter.Serialize(this.SaveStream, new InitEvent(engineSettingsPrefabName, gearDurations, gearSpeeds));
        }
        
        base.Init(fabricEvent, engineSettingsPrefabName, engineSamplePrefabName, parent, gearDurations, gearSpeeds, true);
    }

    public override void UpdateState(CarAudio.eState state)
    {
        if (this.SaveStream != null)
        {
            this.Formatter.Serialize(this.SaveStream, new UpdateStateEvent(state));
        }
        
        base.UpdateState(state);
    }

    public override void SetCarSpeed(float speed)
    {
        if (this.SaveStream != null)
        {
            this.Formatter.Serialize(this.SaveStream, new CarSpeedEvent(speed));
        }
        
        base.SetCarSpeed(speed);
    }

    public override void SetWheelSpin(bool spinning)
    {
        if (this.SaveStream != null)
        {
            this.Formatter.Serialize(this.SaveStream, new WheelSpinEvent(spinning));
        }
        
        base.SetWheelSpin(spinning);
    }

    protected void Update()
    {
        if (this.SaveStream != null)
        {
            this.Formatter.Serialize(this.SaveStream, new UpdateEvent(this.SoundObject.transform, Time.timeSinceLevelLoad - this.StartTime));
            
            base.Update();
        }
        if (this.LoadStream != null)
        {
            while (this.LoadedEvent.Apply(this, Time.timeSinceLevelLoad - this.StartTime))
            {
                try
                {
                    this.LoadedEvent = (AudioEvent)this.Formatter.Deserialize(this.LoadStream);
                }
                catch
                {
                    // Any read failure, including reaching the end of the file, ends replay by
                    // dropping the stream; this frame's base update still runs below.
                    this.LoadStream = null;
                    break;
                }
            }

            base.Update();
        }
    }
}
