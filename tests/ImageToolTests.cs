/*
 * Each test drives the program the way standard input would. It copies the Assets folder into its
 * own temporary directory, builds the scene with Program.Scene and feeds frame lines through
 * Program.Frame. It then checks scene objects, transforms and the files written. Placed stickers
 * are found by their Sprm component. Dispose deletes the copy once the test ends.
 */
using System;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

// The stand-in is static, so every test sits in this one class and builds a fresh scene.
public class ImageToolTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for every test, so each test gets its own randomly named copy of
    /// the assets.
    /// </summary>
    string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    ImageTool Scene(params string[] lines)
    {
        // Resolved from the test binary's folder, so Assets must sit four directories above it.
        var assets = Path.Combine(AppContext.BaseDirectory, "../../../../Assets");
        // Captures that a run of the program left in Assets/ScreenShot stay out.
        foreach (var file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories).Where(f => !f.Contains("ScreenShot") || f.EndsWith(".gitkeep")))
        {
            var to = Path.Combine(dir, Path.GetRelativePath(assets, file));
            // File.Copy creates no folders. Because .gitkeep passes the filter, the empty
            // ScreenShot folder still exists in the copy.
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        // Player.Reset clears GameObject.scene and the static input state, so no objects or held
        // keys carry over from an earlier test.
        var tool = Program.Scene(dir);
        Frames(tool, lines);
        return tool;
    }

    public void Dispose() => Directory.Delete(dir, true);

    static void Frames(ImageTool tool, params string[] lines)
    {
        foreach (var line in lines) Program.Frame(tool, line);
    }

    /// <summary>
    /// Program.Scene removes the template sticker from the scene, so only placed copies are listed.
    /// </summary>
    static GameObject[] Stickers => GameObject.scene.Where(o => o.GetComponent<Sprm>()).ToArray();

    // A sticker placed at the screen's centre, world (0, 0), and the left button let go.
    ImageTool Placing(params string[] lines) => Scene(new[] { "640 360", "640 360 0", "640 360" }.Concat(lines).ToArray());

    [Fact]
    public void StartLoadsThePicture()
    {
        // One frame with no button held; it is the first frame, so Start runs for every behaviour.
        var tool = Scene("0 0");
        Assert.Equal((400, 300), (tool.m_ImgWidth, tool.m_ImgHeight));
        Assert.Equal(400, tool.m_Model.GetComponent<SpriteRenderer>().sprite.texture.width);
    }

    [Fact]
    public void ReadFileLoadsTheJpgElseThePng()
    {
        var tool = Scene();
        using (var jpg = File.Create(dir + "/Img.jpg"))
            new ImageWriter().WriteJpg(new byte[40 * 30 * 3], 40, 30, StbImageWriteSharp.ColorComponents.RedGreenBlue, jpg, 90);
        // A single word invokes the ImageTool method of that name by reflection, after the frame's
        // updates.
        Frames(tool, "ReadFile");
        Assert.Equal((40, 30), (tool.m_ImgWidth, tool.m_ImgHeight));
        Assert.Equal(40, tool.m_Model.GetComponent<SpriteRenderer>().sprite.texture.width);
        File.Delete(dir + "/Img.jpg");
        Frames(tool, "ReadFile");
        Assert.Equal((400, 300), (tool.m_ImgWidth, tool.m_ImgHeight));
    }

    [Fact]
    public void LeftClickPlacesAStickerOnlyOnEmptySpace()
    {
        // Screen (700, 400) maps to world ((700-640)/100, (400-360)/100) = (0.6, 0.4) with the
        // camera at the origin.
        var tool = Scene("700 400", "700 400 0");
        var sticker = Assert.Single(Stickers);
        var t = sticker.transform;
        Assert.Equal((0.6f, 0.4f, 0f, 0.5f, 0.5f), (t.position.x, t.position.y, t.position.z, t.localScale.x, t.localScale.y));
        Assert.Contains(sticker.GetComponent<SpriteRenderer>().sprite, tool.m_SprmObj.GetComponent<Sprm>().m_Sprites);
        // A second press 0.1 units to the right lands on the first sticker, so no new one may
        // appear.
        Frames(tool, "700 400", "710 400 0");
        Assert.Single(Stickers);
    }

    [Fact]
    public void LeftDragMovesTheSticker()
    {
        Placing("640 360 0", "700 400 0");
        var p = Stickers[0].transform.position;
        Assert.Equal((0.6f, 0.4f, 0f), (p.x, p.y, p.z));
    }

    [Fact]
    public void RightButtonRotatesClockwiseUntilLetGo()
    {
        // Moving 10 pixels while held gives a Mouse X axis of 1. The movement after release must
        // add nothing.
        Placing("640 360 1", "650 360 1", "650 360", "660 360");
        Assert.Equal(-100f, Stickers[0].transform.localEulerAngles.z, 3);
    }

    [Fact]
    public void MiddleButtonScalesUntilLetGo()
    {
        // Moving 5 pixels up while held is an axis of 0.5. The scale starts at 0.5 and must end at
        // exactly 1.
        Placing("640 360 2", "640 365 2", "640 365", "640 370");
        Assert.Equal(1f, Stickers[0].transform.localScale.x, 3);
        Assert.Equal(1f, Stickers[0].transform.localScale.y, 3);
    }

    [Fact]
    public void DeleteRemovesOnlyTheStickerUnderTheMouse()
    {
        var tool = Placing("100 100 Delete", "640 360");
        Assert.Single(Stickers);
        Frames(tool, "640 360 Delete");
        Assert.Empty(Stickers);
    }

    [Fact]
    public void LeftControlPansTheCameraAndStopsPlacingAndDragging()
    {
        // Moving 60 by 40 pixels gives axes 6 and 4, which is the camera's expected shift in
        // units.
        var tool = Placing("640 360 LeftControl", "640 360 LeftControl 0", "700 400 LeftControl 0", "700 400 LeftControl", "700 400 LeftControl 0");
        var p = Stickers.Single().transform.position;
        Assert.Equal((0f, 0f), (p.x, p.y));
        var camera = Camera.main.transform.position;
        Assert.Equal((6f, 4f, -10f), (camera.x, camera.y, camera.z));
    }

    [Theory]
    [InlineData("SprmCptureOnly", new byte[] { 0, 0, 0, 0 })]
    [InlineData("SprmCptureOnChar", new byte[] { 200, 200, 200, 255 })]
    public void CaptureWritesThePictureSizedPng(string button, byte[] beside)
    {
        var tool = Placing("640 360 LeftControl", "650 365 LeftControl", button);
        var png = ImageResult.FromMemory(File.ReadAllBytes(Directory.GetFiles(dir + "/ScreenShot", "*.png").Single()));
        Assert.Equal((400, 300), (png.Width, png.Height));
        // The centre pixel (200, 150) of the 400 by 300 image, at byte offset (row × width +
        // column) × 4.
        var centre = png.Data.Skip((150 * 400 + 200) * 4).Take(4).ToArray();
        Assert.Equal(255, centre[3]);
        Assert.NotEqual(centre[0], centre[2]);
        // The top-left pixel: beside holds the colour expected there for each capture method.
        Assert.Equal(beside, png.Data.Take(4));
        Directory.Delete(dir + "/ScreenShot", true);
        Frames(tool, button);
        // After a second capture, the picture and all three buttons must be active again.
        Assert.True(tool.m_Model.activeSelf && tool.m_UI.All(b => b.activeSelf));
    }
}
