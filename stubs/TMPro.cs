// Stand-in for TextMeshPro: a font asset with the font file under it.
namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
        public UnityEngine.Font sourceFontFile;
    }
}
