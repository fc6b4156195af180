// Stand-in for TextMeshPro (TMPro) and AVPro Video: texts, the input field that opens the headset keyboard,
// and a media player that prints what would be played.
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
    // Stand-in for DOTween: a local move spread over the frames of the given duration.
    public static class ShortcutExtensions
    {
        public static void DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            Engine.AddTween(target, endValue, duration);
    }
}
