// Stand-in for Unity's Timeline player (UnityEngine.Playables); not Unity. No tracks play: a
// director's time runs with the game time while it plays and it stops at its duration.

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public class PlayableDirector : Behaviour
    {
        /// <summary>The length of its timeline asset, set as a scene sets it (Host.Set).</summary>
        [SerializeField] private double m_Duration;

        public double time { get; set; }
        public double duration => m_Duration;
        public PlayState state { get; private set; }

        static PlayableDirector()
        {
            Engine.BeforeUpdate += dt =>
            {
                foreach (PlayableDirector d in Object.FindObjectsOfType<PlayableDirector>())
                    if (d.enabled && d.state == PlayState.Playing) d.Advance(dt);
            };
        }

        public void Play() => state = PlayState.Playing;

        public void Stop()
        {
            state = PlayState.Paused;
            time = 0;
        }

        private void Advance(float dt)
        {
            time += dt;
            if (time < m_Duration) return;
            time = m_Duration;
            state = PlayState.Paused;
        }
    }
}
