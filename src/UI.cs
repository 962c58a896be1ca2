using UnityEngine;
using logic;

/// <summary>
/// Screen layout. The screen is 1280 x 720 pixels with the origin at the bottom left; "/Interface"
/// sits at the origin, so its children's local positions are screen positions (the centre of
/// each rect). Scene roots ("Scenes/Logo", "Scenes/MainMenu") are shown at sceneLocalPosition and
/// parked off screen at (0, -20, 1).
/// </summary>
public static class UI
{
    public static readonly float ScreenWidth = 1280f;
    public static readonly float ScreenHeight = 720f;

    public static readonly Vector3 sceneLocalPosition = new Vector3(0f, 0f, 1f);

    // The jump buttons: each takes one half of the screen, the main rect its lower part and the
    // sub rect the band above it; the sprite sits in the outer bottom corner.
    static readonly float BtnHeight = 560f;
    static readonly float SprSize = 160f;
    static readonly float SprMargin = 40f;

    /// <summary>
    /// Also applies the saved options at start: the hand, and the Sound and Music mutes (on only
    /// when exactly 1, as the option screens read them).
    /// </summary>
    public static void resetScreen()
    {
        GameObject.Find("/Interface").transform.localPosition = Vector3.zero;
        setUpDownBtnPosition(PlayerData.getOptionLeftHand() != 0);
        SoundManager.Instance().setMute(PlayerData.getOptionSound() != 1);
        GameObject.Find("BGM").GetComponent<BGMScript>().setMute(PlayerData.getOptionMusic() != 1);
    }

    /// <summary>
    /// Right-handed, the up (jump) button takes the right half and the down button the left half;
    /// left-handed, the halves swap.
    /// </summary>
    public static void setUpDownBtnPosition(bool isLeftHand)
    {
        float half = ScreenWidth / 2f;
        float upCenterX = isLeftHand ? half / 2f : half + half / 2f;
        float downCenterX = isLeftHand ? half + half / 2f : half / 2f;
        float upSprX = isLeftHand ? SprMargin + SprSize / 2f : ScreenWidth - SprMargin - SprSize / 2f;
        float downSprX = isLeftHand ? ScreenWidth - SprMargin - SprSize / 2f : SprMargin + SprSize / 2f;

        placeButton("Up", upCenterX, upSprX);
        placeButton("Down", downCenterX, downSprX);
    }

    static void placeButton(string name, float centerX, float sprX)
    {
        float half = ScreenWidth / 2f;
        float subHeight = ScreenHeight - BtnHeight;

        place("/Interface/" + name + "Btn", centerX, BtnHeight / 2f, half, BtnHeight);
        place("/Interface/" + name + "BtnSub", centerX, BtnHeight + subHeight / 2f, half, subHeight);
        place("/Interface/" + name + "BtnSpr", sprX, SprMargin + SprSize / 2f, SprSize, SprSize);
    }

    static void place(string path, float x, float y, float width, float height)
    {
        RectTransform rt = GameObject.Find(path).GetComponent<RectTransform>();
        rt.localPosition = new Vector3(x, y, rt.localPosition.z);
        rt.sizeDelta = new Vector2(width, height);
    }
}
