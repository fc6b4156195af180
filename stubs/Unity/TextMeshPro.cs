// Stand-in for TextMeshPro (TMPro), AVPro Video and DOTween: texts, the input field that opens the headset
// keyboard, a media player that prints what would be played, and a local move spread over the frames.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";

        public void Select() => Engine.Print("[keyboard] opened for " + name);
    }
}

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour
    {
        public string videoPath = "";

        public void Play() => Engine.Print("[video] playing " + videoPath);
    }

    public class DisplayUGUI : MonoBehaviour
    {
    }
}

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static void DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            Engine.AddTween(target, endValue, duration);
    }
}
