/*
 * Lets a user decorate a loaded picture with sprite objects and save the result as a PNG. Start
 * reads Img.png from the data folder into m_Model's SpriteRenderer and records its pixel size,
 * which later sets the size of the captured area. Update turns mouse and keyboard input into
 * spawning, deleting, rotating and scaling sprite objects and into panning the camera; holding
 * Control switches to panning. Rotate and scale drags share m_RH2dTransform, which is set on
 * button press and cleared on release. Each capture entry point hides objects, then a coroutine
 * grabs the screen at the end of the frame and shows them again.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


public class ImageTool : MonoBehaviour
{
    public GameObject m_SprmObj;

    /// <summary>
    /// Object under the cursor when a right or middle drag began; the per-frame rotate and scale
    /// steps change it, and it is cleared on release.
    /// </summary>
    public Transform m_RH2dTransform;
    public GameObject m_Model;
    public GameObject [] m_UI;


    /// <summary>
    /// Set while a right-button drag rotates m_RH2dTransform; m_b_Sca does the same for
    /// middle-button scaling.
    /// </summary>
    public bool m_b_Rot;
    public bool m_b_Sca;

    /// <summary>
    /// True on any frame where Control is held; Sprm objects read it to stop following the mouse.
    /// </summary>
    public bool m_b_CameraMove;


    /// <summary>
    /// Pixel size of the loaded picture, used as the width and height of the captured area.
    /// </summary>
    public int m_ImgWidth;
    public int m_ImgHeight;

    public Camera m_MainCamera;

    /// <summary>
    /// Tries Img.jpg first; if reading it throws, for example when the file is absent, the catch
    /// loads Img.png the same way, so a jpg wins when both exist.
    /// </summary>
    public void ReadFile()
    {
        Texture2D texture = null;
        try
        {
            byte[] fileData = File.ReadAllBytes(Application.dataPath + "/Img.jpg");
            // LoadImage replaces the 0x0 size with the image's own size, so the Rect below covers
            // the whole picture.
            texture = new Texture2D(0, 0);
            texture.LoadImage(fileData);
            // Uses 100 pixels per unit with a centre pivot, the same scale the capture rectangle
            // assumes.
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
            m_Model.GetComponent<SpriteRenderer>().sprite = sprite;
            m_ImgWidth = texture.width;
            m_ImgHeight = texture.height;
            return;
        }
        catch (System.Exception)
        {
            byte[] fileData = File.ReadAllBytes(Application.dataPath + "/Img.png");
            texture = new Texture2D(0, 0);
            texture.LoadImage(fileData);
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
            m_Model.GetComponent<SpriteRenderer>().sprite = sprite;
            m_ImgWidth = texture.width;
            m_ImgHeight = texture.height;
        }
    }


    // Use this for initialization
    void Start()
    {
        m_MainCamera = Camera.main;

        Texture2D texture = null;
        {
            byte[] fileData = File.ReadAllBytes(Application.dataPath + "/Img.png");
            texture = new Texture2D(0, 0);
            texture.LoadImage(fileData);
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
            m_Model.GetComponent<SpriteRenderer>().sprite = sprite;
            m_ImgWidth = texture.width;
            m_ImgHeight = texture.height;
        }
    }

    /// <summary>
    /// Hides the picture as well as the UI, so the capture leaves the picture out.
    /// </summary>
    public void SprmCptureOnly()
    {
        m_Model.SetActive(false);
        foreach (var item in m_UI)
        {
            item.SetActive(false);
        }
        StartCoroutine(CaptureWithAlpha());
    }
    /// <summary>
    /// Hides only the UI, so both the picture and the sprite objects are captured.
    /// </summary>
    public void SprmCptureOnChar()
    {
        foreach (var item in m_UI)
        {
            item.SetActive(false);
        }
        StartCoroutine(CaptureWithAlpha());
    }

    IEnumerator CaptureWithAlpha()
    {
        // Waiting for the end of the frame lets the frame render without the hidden objects before
        // ReadPixels copies the screen.
        yield return new WaitForEndOfFrame();
        try
        {
                // 创建一个新的2D纹理，格式设为ARGB32  
                Texture2D t2d = new Texture2D(m_ImgWidth, m_ImgHeight,TextureFormat.ARGB32,false);

                // The capture rectangle is centred on the picture as the camera shows it and sized to
                // the loaded image in pixels, so it only matches the picture when one world unit shows
                // 100 screen pixels; e.g. a 1920x1080 screen, a camera at (0, 0) and 800x600 image
                // reads from (560, 240).
                t2d.ReadPixels(new Rect(Screen.width / 2 - m_ImgWidth / 2 - m_MainCamera.transform.position.x * 100, Screen.height / 2 - m_ImgHeight / 2 - m_MainCamera.transform.position.y * 100, m_ImgWidth, m_ImgHeight), 0, 0);//使读取纹理像素的矩形框成为可变参数即可。  

                // The file name carries the current time to the second, so two captures within the
                // same second write to the same path.
                t2d.Apply(); byte[] bytes = t2d.EncodeToPNG(); System.IO.File.WriteAllBytes(Application.dataPath + "/ScreenShot/" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png", bytes);
                Destroy(t2d);
        }
        finally
        {
            // Objects hidden by either capture entry point are re-enabled here, after the file is
            // written or its write fails.
            m_Model.SetActive(true);
            foreach (var item in m_UI)
            {
                item.SetActive(true);
            }
        }
    }

    byte[] LoadBin(string path)
    {
        BinaryReader readFile = new BinaryReader(new FileStream(path, FileMode.Open));
        byte[] bytInfo = readFile.ReadBytes((int)readFile.BaseStream.Length);
        readFile.Close();
        return bytInfo;
    }


    // Update is called once per frame
    void Update()
    {
        // While Control is held, this frame's mouse motion pans the camera, and left clicks do not
        // spawn.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            m_b_CameraMove = true;
        }
        else
        {
            m_b_CameraMove = false;
        }
        if (Input.GetMouseButtonDown(0))
        {
            if (m_b_CameraMove)
            {
                return;
            }
            // Spawning happens only on empty space: a point with any collider under it spawns
            // nothing.
            if (!Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition)))
            {
                // ScreenToWorldPoint keeps the camera's z, so z is reset to 0 to put the object on
                // the picture's plane; x and y scale start at 0.5.
                GameObject obj = (GameObject)Instantiate(m_SprmObj, Camera.main.ScreenToWorldPoint(Input.mousePosition), Quaternion.identity);
                Vector3 p = obj.transform.position;
                p.z = 0;
                obj.transform.position = p;
                Vector3 ls = obj.transform.localScale;
                ls.x = 0.5f; ls.y = 0.5f;
                obj.transform.localScale = ls;
            }
        }
        //右键按下 开启子管理器【旋转
        if (Input.GetMouseButtonDown(1))
        {
            Vector2 mousepos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            //抛射线
            if (Physics2D.OverlapPoint(mousepos))
            {
                // The transform is stored even when the ray hits nothing, but rotation starts only
                // on a hit.
                RaycastHit2D hit = Physics2D.Raycast(mousepos, Vector2.down);
                m_RH2dTransform = hit.transform;  //传送给子管理器  
                if (hit)
                {
                    m_b_Rot = true;
                }
            }
        }
        //中键按下 开启子管理器【缩放
        if (Input.GetMouseButtonDown(2))
        {
            //鼠标点击位置
            Vector2 mousepos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            //必须点击ob
            if (Physics2D.OverlapPoint(mousepos))
            {
                RaycastHit2D hit = Physics2D.Raycast(mousepos, Vector2.down);
                m_RH2dTransform = hit.transform;  //传送给子管理器  
                if (hit)
                {
                    m_b_Sca = true;
                }
            }
        }


        if (Input.GetKeyDown(KeyCode.Delete))
        {
            //鼠标点击位置
            Collider2D thisSprm = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            Debug.Log(thisSprm);
            //必须点击ob
            if (thisSprm != null && thisSprm.gameObject)
            {
                Destroy(thisSprm.gameObject);
            }
        }



        //右键/中键松开 关子管理器 用update不会断、
        if (m_b_Rot && Input.GetMouseButtonUp(1))
        {
            m_b_Rot = false;
            m_RH2dTransform = null;
        }
        if (m_b_Sca && Input.GetMouseButtonUp(2))
        {
            m_b_Sca = false;
            m_RH2dTransform = null;
        }
        // Rotation follows horizontal mouse motion: a Mouse X of 0.1 in one frame changes the z
        // angle by -10 degrees.
        if (m_b_Rot)
        {
            // Holding Control during a drag pauses it, and the early return also skips the camera
            // block below for that frame.
            if (m_b_CameraMove)
            {
                return;
            }
            float RotValue = Input.GetAxis("Mouse X");
            Debug.Log(RotValue);
            Vector3 newla = m_RH2dTransform.transform.localEulerAngles;
            newla.z -= RotValue * 100f;
            m_RH2dTransform.transform.localEulerAngles = newla;
        }
        if (m_b_Sca)
        {
            if (m_b_CameraMove)
            {
                return;
            }
            // Vertical mouse motion is added directly to x and y scale, so a Mouse Y of 0.2 grows
            // a scale of 0.5 to 0.7.
            float ScaValue = Input.GetAxis("Mouse Y");
            Debug.Log(ScaValue);
            Vector3 ls = m_RH2dTransform.transform.localScale;
            ls.x += ScaValue;
            ls.y += ScaValue;
            m_RH2dTransform.transform.localScale = ls;
          

        }

        // Mouse deltas move the camera one world unit per axis unit, which also shifts the capture
        // rectangle because it is offset by the camera position.
        if (m_b_CameraMove)
        {
            float x = Input.GetAxis("Mouse X");//获取鼠标X轴移动量。
            float y = Input.GetAxis("Mouse Y");
            Vector3 pos = m_MainCamera.transform.position;
            pos.x += x;
            pos.y += y;
            m_MainCamera.transform.position = pos;
        }
        
    }



}
