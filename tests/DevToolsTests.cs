/*
 * Opens the developer test scenes by name and checks what they build through Unity scene queries,
 * then plays into a level to check how the cameras are laid out. Named collects the Transforms
 * with a given name, which most tests use to reach the objects a scene created, and then the tests
 * compare positions, meshes or list entries with values they compute themselves.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Issue 10: the test scenes run when the player opens them, and the level scene's LayoutManager
/// fits the cameras to the board.
/// </summary>
public class DevToolsTests : BoardCase
{
    /// <summary>
    /// FindObjectsOfType skips inactive objects by default, so only active Transforms with that
    /// exact name are returned.
    /// </summary>
    static Transform[] Named(string name) { return Object.FindObjectsOfType<Transform>().Where(t => t.name == name).ToArray(); }

    [Fact]
    public void RippleOffsetsMoveTheGridOnlyOnceADropFalls()
    {
        PlayerKit.Launch();
        PlayerKit.Run("open RippleTester", "wait 1");
        var tiles = Named("GridCell(Clone)");
        // The ripple scene is expected to create exactly 100 grid tiles.
        Assert.Equal(100, tiles.Length);
        // At first each tile sits on whole-number x and y with z at 0, to 4 decimal places.
        Assert.All(tiles, t => Assert.Equal(0f, (t.position - new Vector3(Mathf.Round(t.position.x), Mathf.Round(t.position.y), 0)).magnitude, 4));
        PlayerKit.Run("wait 1.5");
        // After 1.5 seconds at least one tile is more than 0.01 off its whole-number spot.
        Assert.Contains(tiles, t => (t.position - new Vector3(Mathf.Round(t.position.x), Mathf.Round(t.position.y), 0)).magnitude > 0.01f);
    }

    [Fact]
    public void SlerpTakesItsFractionFromTheSlider()
    {
        PlayerKit.Launch();
        string screen = PlayerKit.Run("open SlerpTest", "slider 0.5");
        Assert.Contains("gui slider: 0.5", screen);
        // The object must sit exactly where Vector3.Slerp puts it between the two ends at the
        // slider's 0.5.
        Assert.Equal(Vector3.Slerp(new Vector3(-2, 0, 0), new Vector3(2, -3, 0), 0.5f), Named("SlerpTest")[0].position);
    }

    [Fact]
    public void Slerp2ArcsBetweenItsEndsBowingEachWayInTurn()
    {
        PlayerKit.Launch();
        PlayerKit.Run("open SlerpTest2");
        var sun = Named("Sun")[0];
        bool up = false, down = false;
        for (int i = 0; i < 60; i++)
        {
            PlayerKit.Run("wait 0.0167");
            var p = sun.position;
            // Each trip runs on a circle through (-3 0) and (3 0) whose centre lies across the chord.
            var centre = new Vector3(0, p.y > 0 ? -0.825f : 0.825f, 0);
            // Both ends are about 3.111 from the centre (sqrt(3² + 0.825²) = sqrt(9.680625)), so
            // the sun's distance must match that to 3 decimals on every frame.
            Assert.Equal((new Vector3(3, 0, 0) - centre).magnitude, (p - centre).magnitude, 3);
            up |= p.y > 0.5f;
            down |= p.y < -0.5f;
        }
        // Over 60 frames of roughly 1/60 s the sun must pass above 0.5 and below -0.5, so both
        // arcs are seen.
        Assert.True(up && down);
    }

    [Fact]
    public void PolygonTesterBuildsItsMeshFromTheOutline()
    {
        PlayerKit.Launch();
        PlayerKit.Run("open PolygonTester");
        var mesh = Object.FindObjectOfType<PolygonTester>().GetComponent<MeshFilter>().mesh;
        Vector2[] outline = mesh.vertices.Select(v => new Vector2(v.x, v.y)).ToArray();
        // The outline must have 12 vertices, with the fourth at (0.5, 1).
        Assert.Equal(12, outline.Length);
        Assert.Equal(new Vector2(0.5f, 1f), outline[3]);
        Assert.All(mesh.vertices, v => Assert.Equal(0f, v.z));
        // Triangles and UVs must equal what Triangulator and UvCalculator (scale 1.5) give for the
        // same outline.
        Assert.Equal(new Triangulator(outline).Triangulate(), mesh.triangles);
        Assert.Equal(UvCalculator.CalculateUVs(mesh.vertices, 1.5f), mesh.uv);
    }

    [Fact]
    public void KeyPAddsALeaderboardEntryAndScrollsBack()
    {
        PlayerKit.Launch();
        string screen = PlayerKit.Run("open LeaderboardTester", "key P", "key P", "wait 0.1");
        var list = Named("Slider")[0];
        // Two presses of P give two active clones; the template child, which has no "(Clone)"
        // suffix, stays inactive.
        Assert.Equal(2, list.Cast<Transform>().Count(e => e.gameObject.activeSelf && e.name == "Leaderboard_Avatar(Clone)"));
        Assert.False(list.Find("Leaderboard_Avatar").gameObject.activeSelf);
        Assert.Equal(2, screen.Split('\n').Count(l => l.Trim() == "Text_Name: Player"));
        // A horizontal normalized position of 0 is the left end of the scroll view.
        Assert.Equal(0f, list.GetComponent<ScrollRect>().horizontalNormalizedPosition);
    }

    [Fact]
    public void LayoutManagerCentresTheCamerasOnTheBoard()
    {
        PlayerKit.Launch(GameType.Matching3);
        PlayerKit.Run("wait 3", "click Button_Play", "wait 4", "click Button_Play", "wait 5");
        var state = Game.instance.board.state;
        // The board spans max minus min plus one cells on its larger side; for example, x 0..8 and
        // y 0..6 give 9.
        int size = Mathf.Max(state.maxX - state.minX, state.maxY - state.minY) + 1;
        var rig = Object.FindObjectOfType<CameraControl>().transform;
        // The camera rig is centred on the board's midpoint at z 100.
        Assert.Equal(new Vector3((state.minX + state.maxX) / 2f, (state.minY + state.maxY) / 2f, 100f), rig.position);
        // The expected size reduces to max(size, 8), so boards smaller than 8 cells still get a
        // size of 8.
        Assert.Equal(9f * Mathf.Max(size, 8) / 9f, Game.instance.cam.orthographicSize, 4);
        // The tutorial camera sits 50 units behind the main camera on z.
        Assert.Equal(Game.instance.cam.transform.position + new Vector3(0, 0, -50), rig.GetComponent<LayoutManager>().tutorialCam.transform.position);
    }
}
