/*
 * Renders a mood-dependent emoji, optionally with a tilted thumb and a moved camera, into a
 * caller-supplied RenderTexture. Start registers the static instance, hides the camera and thumb,
 * and records their starting pose. Textures load 0.6 seconds later; snapshots taken before then
 * keep the material's current texture. The camera stays inactive and is rendered manually for each
 * snapshot.
 */
using UnityEngine;
using System.Collections.Generic;

public class EmojiController : MonoBehaviour {
    static int TextureCount = 40;

    static EmojiController Instance;
    Camera cam;
    public Material EmojiMaterial;
    public GameObject ThumbUp;
    public float zAngleBottom = -17;
    public float zANgleTop = 20;
    
    Vector3 posCam0;
    public Vector3 posCamZoom;
    public Vector3 posCamFar;


    static List<Texture2D> textures;
    static Vector3 ThumbEuler;


    void Start()
    {
        Instance = this;
        cam = GetComponentInChildren<Camera>();
        cam.gameObject.SetActive(false);
        Instance.posCam0 = cam.transform.localPosition;
        textures = new List<Texture2D>();
        ThumbEuler = ThumbUp.transform.eulerAngles;
        ThumbUp.SetActive(false);
        Invoke("_lateStart", 0.6f);
    }


    void _lateStart()
    {
        for (int i=0; i<TextureCount; i++)
        {
            // Names are zero-padded to five digits, for example smil__00007; a missing resource
            // adds null to the list.
            textures.Add(Resources.Load<Texture2D>("SmileyTexture/smil__" + i.ToString("00000")));
        }
    }

    public static void MakeSnapshotForMood(RenderTexture outImage, float mood, float thumb = 0, float zoom=0)
    {
        mood = Mathf.Sqrt(mood);
        // Mood is square-rooted and then inverted: mood 0.25 gives 0.5 and idx (1-0.5)*40 = 20,
        // mood 1 gives 0, and mood 0 gives 40, which is clamped to 39.
        int idx = (int)((1 - mood) * EmojiController.TextureCount);
        if(textures.Count>0)
            Instance.EmojiMaterial.mainTexture = textures[Mathf.Clamp(idx, 0, EmojiController.TextureCount - 1)];

        if(thumb>0)
        {
            Instance.ThumbUp.SetActive(true);
            // A thumb value in 0..1 lerps the z angle from zAngleBottom to zANgleTop; a value of 0
            // or less hides the thumb.
            Instance.ThumbUp.transform.eulerAngles = new Vector3(ThumbEuler.x, ThumbEuler.y, Mathf.Lerp(Instance.zAngleBottom,Instance.zANgleTop,thumb));
        } else
        {
            Instance.ThumbUp.SetActive(false);
        }

        // Positive zoom moves the camera toward posCamZoom, negative zoom moves it toward
        // posCamFar by its magnitude, and 0 keeps the start position.
        if(zoom>=0)
        {
            Instance.cam.transform.localPosition = Vector3.Lerp(Instance.posCam0, Instance.posCamZoom, zoom);
        } else if(zoom  <0)
        {
            Instance.cam.transform.localPosition = Vector3.Lerp(Instance.posCam0, Instance.posCamFar, -zoom);
        }

        Instance.cam.targetTexture = outImage;
        Instance.cam.Render();
    }

    void OnDestroy()
    {
        // Resets the shared material to the first texture, once they are loaded.
        if (textures.Count > 0)
            EmojiMaterial.mainTexture = textures[0];
    }
}
