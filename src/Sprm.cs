/*
 * Gives each spawned decoration a random sprite from m_Sprites when it awakes and lets it be
 * dragged with the mouse. It finds the ImageTool by tag so that dragging can check the camera-move
 * flag, which is set while Control is held.
 */
using UnityEngine;

public class Sprm : MonoBehaviour
{
    public GameObject m_ImageTool;
    public Sprite[] m_Sprites;

    Vector3 m_ScreenPoint;
    SpriteRenderer m_SpriteRenderer;

    void Start()
    {
        
    }

    private void Awake()
    {
        m_ImageTool = GameObject.FindGameObjectWithTag("ImageTool");
        m_SpriteRenderer = GetComponent<SpriteRenderer>();
        int random = Random.Range(0, m_Sprites.Length);
        m_SpriteRenderer.sprite = m_Sprites[random];
    }

    void Update()
    {
       
    }

    private void OnMouseDrag()      // 拖动物体跟随鼠标
    {
        if (m_ImageTool.GetComponent<ImageTool>().m_b_CameraMove)
        {
            return;
        }
        // The z from ScreenToWorldPoint is then set to 0 to keep the object on the picture's
        // plane.
        Vector3 screenSpace = new Vector3(Input.mousePosition.x, Input.mousePosition.y, m_ScreenPoint.z);
        Vector3 worldPosition = Camera.main.ScreenToWorldPoint(screenSpace);
        worldPosition.z = 0;
        transform.position = worldPosition;
    }
}
