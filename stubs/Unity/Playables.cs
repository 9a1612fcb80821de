// Stand-in for UnityEngine.Playables (Timeline's PlayableDirector); not Unity. Nothing plays yet.
namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour { }
}
