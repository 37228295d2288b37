using System.Collections.Generic;
using UnityEngine;

namespace RaceKings.CameraSequencer {


    [DisallowMultipleComponent]
    public class CameraSequencer : MonoBehaviour {

        /// <summary>
        /// Shared across instances, so only the sequencer that most recently called Play advances
        /// in LateUpdate.
        /// </summary>
        private static CameraSequencer _activeCameraSequencer;

        public List<CameraShot> CameraShots = new List<CameraShot>();
        public CameraShot lastEvaluatedShot { get; set; }
        public CS_CameraValues CameraValues;

        public ePlayState PlayState { get; private set; }
        public bool PlayedOnce { get; private set; }

        private Camera _camera;
        private float _playTime;
        private bool _loop;

        private Dictionary<CameraShot, float> _cameraShotToStartTime;

        private float _duration = -1;
        public float Duration {
            get { return _duration; }
            private set { _duration = value; }
        }

        #region LifeCycle

        private void Awake() {
            // Start needs at least one shot for Last(). Deactivating here keeps Start from running
            // on an empty list.
            if (CameraShots.Count == 0) {
                Debug.LogWarning(Topic.Camera, "Ignoring empty camera sequencer!");
                this.gameObject.SetActive(false);
                return;
            }

            CameraValues = new CS_CameraValues();
        }

        private void Start() {
            // Init members
            this.PlayState = ePlayState.NotPlaying;
            this.PlayedOnce = false;
            SetDuration();

            // Init the first camera
            lastEvaluatedShot = this.CameraShots.Last<CameraShot>();

            // Cache the start time of each shot as getting this total is O(n) every time.
            _cameraShotToStartTime = new Dictionary<CameraShot, float>();
            // Each entry holds the running total including that shot; for shots of 2 and 3 seconds
            // the entries are 2 and 5.
            float startTime = 0;
            foreach (CameraShot cameraShot in this.CameraShots) {
                startTime += cameraShot.GetDuration();
                _cameraShotToStartTime.Add(cameraShot, startTime);
            }
            // The last shot maps to 0, so resuming from it restarts the sequence from the
            // beginning.
            _cameraShotToStartTime[this.CameraShots.Last<CameraShot>()] = 0; // After the last shot, let's use the initial camera values.
        }
        
        public void Play(Camera camera, bool loop = true, bool playFromLastShot = false) {

            // The last values can be lost after scene load, so just new up another one. Else will stomp over main game camera.
            if (CameraValues == null) {
                CameraValues = new CS_CameraValues();
            }

            if (camera == null) {
                return;
            }

            this.PlayState = ePlayState.Playing;
            _activeCameraSequencer = this;
            _camera = camera;
            if (playFromLastShot) {
                // If the shot has no entry, _playTime keeps whatever value it had before.
                if (_cameraShotToStartTime.ContainsKey(this.lastEvaluatedShot)) {
                    _playTime = _cameraShotToStartTime[this.lastEvaluatedShot];
                }
            }
            else {
                _playTime = 0;
            }
            _loop = loop;
            this.PlayedOnce = false;

            // Applies immediately, so the camera shows the shot this frame instead of waiting for
            // LateUpdate.
            Evaluate(_playTime, CameraValues);
            CameraValues.ApplyValuesToCamera(camera, CS_FadeOutQuad.GetComponent(camera));
        }

        public void Stop() {
            this.PlayState = ePlayState.NotPlaying;
        }

        private void LateUpdate() {
            if (_activeCameraSequencer != this || this.PlayState == ePlayState.NotPlaying || _camera == null) {
                return;
            }

            // Do this first, can loop set time back to 0.
            if (_playTime >= this.Duration) {
                this.PlayedOnce = true;
                if (_loop) {
                    _playTime = 0;
                }
                else {
                    this.PlayState = ePlayState.NotPlaying;
                    return;
                }
            }

            Evaluate(_playTime, CameraValues);
            CameraValues.ApplyValuesToCamera(_camera, CS_FadeOutQuad.GetComponent(_camera));

            // Time advances only while Playing; any other state holds the current frame.
            if (this.PlayState == ePlayState.Playing) {
                _playTime += Time.deltaTime;
            }
        }

        #endregion

        /// <remarks>
        /// If dontSetLastShot set we're being called from replays loading screen which Lerps over to the main camera.
        /// This causes a bad footprint in lastEvaluatedShot which causes a visual snap when the camera evaluation routine is subsequently constructed.
        /// The normal Play() function uses last shot to seed camera position - setting bad footprint props this with incorrect main camera values.
        /// So we just skip setting this for this path, since the subsequent Evaluation SHOULD give valid set. It does.
        /// </remarks>
        public void Evaluate(float time, CS_CameraValues cameraValues, bool dontSetLastShot = false) {
            for (int index = 0; index < this.CameraShots.Count; ++index) {
                CameraShot cs = this.CameraShots[index];
                float lerpValue = 0;  // What point is this frame along the length of this shot? Example. if this shot is in range 0.1 - 0.3 and the current time value is 0.2 then the value is 0.5.
                float startTime = 0;  // What is the time at the start of this shot? In example, 0.1        

                // Sample at this time. Cannot cache like start times as user can manipulate durations through inspector.
                for (int i = 0; i < index; i++) {
                    startTime += this.CameraShots[i].GetDuration();
                }

                // Skip if not in required shot.
                if (time < startTime) {
                    continue;
                }

                // Did we hit the right shot, evaluate the current camera values
                if (time < startTime + cs.GetDuration()) {
                    // For example, a shot starting at 2 and lasting 4 gives 0.25 at time 3. A
                    // zero-length shot never gets here, so there is no division by zero.
                    lerpValue = (time - startTime) / cs.GetDuration();
                    cs.Lerp(lerpValue, cameraValues);

                    if (this.lastEvaluatedShot != cs && !dontSetLastShot) {
                        this.lastEvaluatedShot = cs;
                    }
                    break;
                }
            }
        }

        public void SetDuration() {
            _duration = 0;

            int shotCount = this.CameraShots.Count;
            for (int index = 0; index < shotCount; ++index) {
                CameraShot cs = this.CameraShots[index];
                _duration += cs.GetDuration();
            }
        }

        public CameraShot GetCameraShotFromScrubPosition(float scrubPosition) {
            if (this.CameraShots == null || this.CameraShots.Count == 0) {
                return null;
            }

            if (this.CameraShots.Count == 1) {
                return this.CameraShots[0];
            }

            SetDuration();

            float startTime = 0;

            foreach (var shot in CameraShots) {
                if (shot) {
                    // Groups as (inside range) || is last, so the last shot catches a scrub of 1
                    // or more. Null shots are skipped and add no time. With durations 2 and 3, a
                    // scrub of 0.5 (2.5s) returns the second shot.
                    if ((scrubPosition * Duration >= startTime) && (scrubPosition * Duration < startTime + shot.GetDuration()) || this.CameraShots.Last<CameraShot>() == shot) {
                        return shot;
                    }
                    startTime += shot.GetDuration();
                }
            }

            return null;
        }

        public Vector2 GetScrubPosition(CameraShot shot) {
            float startTime = 0;
            float endTime = 0;

            if (this.CameraShots.Contains(shot)) {
                int shotIndex = this.CameraShots.IndexOf(shot);
                for (int index = 0; index < shotIndex; index++) {
                    startTime += this.CameraShots[index].GetDuration();
                }
                endTime = startTime + shot.GetDuration();
            }

            // The result is normalised by Duration; with durations 2 and 3, the second shot gives
            // (0.4, 1). A shot not in the list gives (0, 0), and a Duration of 0 gives NaN or
            // infinite values.
            return new Vector2(startTime, endTime) / Duration;
        }

        private void OnDestroy() {
            this.Stop();
        }
    }
}
