// The start: builds what the Unity scene holds and runs one frame for each line of standard input
// (see README.md for the line format).
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        var tool = Scene(args.Length > 0 ? args[0] : "Assets");
        string line;
        while ((line = System.Console.ReadLine()) != null) Frame(tool, line);
    }

    // The camera, the tool tagged "ImageTool", the picture, three buttons, and the sticker prefab,
    // which is kept out of the scene as an asset is.
    public static ImageTool Scene(string dataPath)
    {
        Player.Reset();
        Application.dataPath = dataPath;
        new GameObject().AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
        var tool = new GameObject("ImageTool").AddComponent<ImageTool>();
        tool.m_Model = new GameObject();
        tool.m_Model.AddComponent<SpriteRenderer>();
        tool.m_UI = new[] { new GameObject(), new GameObject(), new GameObject() };
        tool.m_SprmObj = new GameObject();
        GameObject.scene.Remove(tool.m_SprmObj);
        tool.m_SprmObj.AddComponent<SpriteRenderer>();
        tool.m_SprmObj.AddComponent<Collider2D>();
        tool.m_SprmObj.AddComponent<Sprm>().m_Sprites = Directory.GetFiles(dataPath + "/Sprites", "*.png").OrderBy(f => f).Select(file =>
        {
            var texture = new Texture2D(0, 0);
            texture.LoadImage(File.ReadAllBytes(file));
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
        }).ToArray();
        return tool;
    }

    // "X Y [held...]": the mouse and what is held; a single word: a click on the button calling that method.
    public static void Frame(ImageTool tool, string line)
    {
        var words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 1)
            Player.Frame(Input.mousePosition, Input.held, () => typeof(ImageTool).GetMethod(words[0]).Invoke(tool, null));
        else
            Player.Frame(new Vector3(int.Parse(words[0]), int.Parse(words[1]), 0), words.Skip(2), null);
    }
}
