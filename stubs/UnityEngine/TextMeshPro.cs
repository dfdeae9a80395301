// A stand-in for the engine's TextMeshPro package: a text component that keeps its text.
namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text;

        public void SetText(string sourceText) => text = sourceText;
    }
}
