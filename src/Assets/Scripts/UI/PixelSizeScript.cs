/*
 * Every frame, recomputes the screen-resolution label from the width and height fields. The
 * resolution is width*8 by height*8+96, so 100 and 60 give 800x576.
 */
using UnityEngine;

public class PixelSizeScript : MonoBehaviour
{
    private UIInput widthInput;
    private UIInput heightInput;
    private UILabel label;

    void Start()
    {
        widthInput = GameObject.Find("InputWidth").GetComponent<UIInput>();
        heightInput = GameObject.Find("InputHeight").GetComponent<UIInput>();
        label = GetComponent<UILabel>();
    }

    void Update()
    {
        try
        {
            int width = int.Parse(widthInput.text);
            int height = int.Parse(heightInput.text);
            int w = width * 8;
            int h = height * 8 + 96;
            label.text = "Screen Res: (" + w.ToString() + "x" + h.ToString() + ")";
        }
        catch (System.Exception)
        {
            // Any parse failure, including empty, non-numeric or overflowing text, shows empty
            // parentheses.
            label.text = "Screen Res: ()";
        }
    }
}
