// Stand-in for NGUI's widgets (UIWidget, UISprite, UILabel, UITexture): their state only; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public float alpha = 1f;
    public int width = 100;
    public int height = 100;

    public virtual void MakePixelPerfect()
    {
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z));
        Vector3 scale = transform.localScale;
        transform.localScale = new Vector3(Mathf.Sign(scale.x), Mathf.Sign(scale.y), 1f);
    }
}

public class UISprite : UIWidget
{
    public string spriteName = "";
    private float _FillAmount = 1f;

    public float fillAmount
    {
        get { return _FillAmount; }
        set { _FillAmount = Mathf.Clamp01(value); }
    }
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UITexture : UIWidget
{
    public Texture mainTexture;

    public override void MakePixelPerfect()
    {
        Texture2D texture = mainTexture as Texture2D;
        if (texture != null)
        {
            width = texture.width;
            height = texture.height;
        }
        base.MakePixelPerfect();
    }
}
