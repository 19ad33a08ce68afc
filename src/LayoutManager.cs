/*
 * Fits the cameras and scaled scene elements to the screen aspect ratio and the board's extent.
 * Start waits until Game and its board exist, then GetCenterAndSize centres the camera rig and
 * sets boardSize, IdentifyLayout picks or blends a LayoutSetting by width/height ratio, and
 * ApplySettings pushes it to the cameras, girlScaler and the HUD swipe hint. GetCenterAndSize must
 * run first because boardSize feeds both later steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct LayoutSetting
{
    public string name;
    public float ratio;
    public float orthographicsSize;
    public float camPositionX;
    public float girlScale;
    public bool tablet;
    public float swipeHintY;
    public float swipeHintScale;

    /// <summary>
    /// Scales the size by max(boardSize, 8) / 9, so boards under 8 cells frame like 8. Example:
    /// size 5 with boardSize 10 gives about 5.56, and with boardSize 6 gives about 4.44.
    /// </summary>
    public float GetOrthographic(int boardSize)
    {
        var t = Mathf.Max(boardSize, 8f) / 9f;
        return orthographicsSize * t;

    }
}

public class LayoutManager : MonoBehaviour
{
    public bool tablet;
    public float ratio;
    public int boardSize;
    public LayoutSetting layoutSetting;
    public LayoutSetting[] layoutSettings;
    public Transform girlScaler;
    public Camera mainCam;
    public Camera tutorialCam;
    public Camera topCam;
    public Transform cameraControlTransform;

    IEnumerator Start()
    {
        while (ReferenceEquals(Game.instance, null))
        {
            yield return true;
        }

        while (Game.instance.board == null)
        {
            yield return true;
        }

        GetCenterAndSize();
        layoutSetting = IdentifyLayout();
        ApplySettings();
    }

    /// <summary>
    /// layoutSettings must be sorted by ascending ratio. A ratio at or below an entry returns that
    /// entry, one between two entries blends them, and one above the last returns the last.
    /// Example: entries 0.5 and 0.75 with screen ratio 0.6 blend at 0.4. Only the blended result
    /// shifts camPositionX by 0.1 per cell below 9, so boardSize 7 moves it by -0.2.
    /// </summary>
    LayoutSetting IdentifyLayout()
    {
        ratio = (float) Screen.width / (float) Screen.height;
        CheckDevice();
        for (int i = 0; i < layoutSettings.Length - 1; i++)
        {
            if (ratio <= layoutSettings[i].ratio)
            {
                return layoutSettings[i];
            }

            if (ratio >= layoutSettings[i + 1].ratio)
            {
                continue;
            }

            var totalDiff = layoutSettings[i + 1].ratio - layoutSettings[i].ratio;
            var diff = ratio - layoutSettings[i].ratio;
            var lerpValue = diff / totalDiff;
            return new LayoutSetting()
            {
                ratio = Mathf.Lerp(layoutSettings[i].ratio, layoutSettings[i + 1].ratio, lerpValue),
                girlScale = Mathf.Lerp(layoutSettings[i].girlScale,
                    layoutSettings[i + 1].girlScale,
                    lerpValue),
                orthographicsSize = Mathf.Lerp(layoutSettings[i].orthographicsSize,
                    layoutSettings[i + 1].orthographicsSize, lerpValue),
                camPositionX = Mathf.Lerp(layoutSettings[i].camPositionX,
                    layoutSettings[i + 1].camPositionX, lerpValue) - (9 - boardSize) * 0.1f,
                swipeHintY = Mathf.Lerp(layoutSettings[i].swipeHintY,
                    layoutSettings[i + 1].swipeHintY, lerpValue),
                swipeHintScale = Mathf.Lerp(layoutSettings[i].swipeHintScale,
                    layoutSettings[i + 1].swipeHintScale, lerpValue),
            };
        }

        return layoutSettings[layoutSettings.Length - 1];
    }


    /// <summary>
    /// Screen height in inches above 3.1 marks a tablet; the flag is never cleared.
    /// </summary>
    void CheckDevice()
    {
        float height = Screen.height / Screen.dpi;
        if (height > 3.1)
            tablet = true;
    }

    void ApplySettings()
    {
        girlScaler.localScale = layoutSetting.girlScale * Vector3.one;
        var orthographicSize = layoutSetting.GetOrthographic(boardSize);
        mainCam.orthographicSize = topCam.orthographicSize = tutorialCam.orthographicSize = orthographicSize;
        mainCam.transform.localPosition = new Vector3(layoutSetting.camPositionX, 0f, 0f);
        // The tutorial camera sits 50 units behind the main camera on z.
        tutorialCam.transform.position = mainCam.transform.position + new Vector3(0f, 0f, -50f);
        StartCoroutine(HUD.instance.SetSwipePosition(layoutSetting.swipeHintY, layoutSetting.swipeHintScale));
    }


    /// <summary>
    /// Centres on the middle of the board's bounds; boardSize is the larger span in cells, so minX
    /// 0 and maxX 8 gives 9.
    /// </summary>
    void GetCenterAndSize()
    {
        var boardState = Game.instance.board.state;
        var centerX = boardState.minX + (boardState.maxX - boardState.minX) * 0.5f;
        var centerY = boardState.minY + (boardState.maxY - boardState.minY) * 0.5f;
        cameraControlTransform.position = new Vector3(centerX, centerY, 100f);

        boardSize = Mathf.Max(Mathf.Abs(boardState.maxY - boardState.minY),
                        Mathf.Abs(boardState.maxX - boardState.minX)) + 1;
    }
}
