/*
 * Maps the integers 0 to 1535 onto a loop of fully saturated colours and back again. The loop has
 * six banks of 256 steps. In each bank one channel stays at 255, one stays at 0, and the third
 * ramps up or down, so the colour runs red, yellow, green, cyan, blue, magenta. GetRandomColor
 * picks a value and passes it through GetColor. GetValue inverts GetColor for colours that lie on
 * the loop.
 */
using UnityEngine;

public class BrightColor
{
    public static Color GetRandomColor(System.Random r)
    {
        // Next(1536) returns 0 to 1535, which spans all six banks.
        int v = r.Next(1536);

        return GetColor(v);
    }

    public static int GetValue(Color c)
    {
        // Channels are truncated rather than rounded, so a colour from GetColor must survive the
        // float round trip to land back on the same integer.
        int red = (int)(c.r * 255);
        int green = (int)(c.g * 255);
        int blue = (int)(c.b * 255);

        if (red == 255 && blue == 0)
        {
            return green;
        }
        else if (green == 255 && blue == 0)
        {
            // The branches are tested in order, so pure red (255,0,0) takes the first one and
            // returns 0. Example: (100,255,0) gives 255-100+256 = 411, and GetColor(411) is bank
            // 1, index 155, which gives r = 255-155 = 100.
            return 255 - red + 256;
        }
        else if (green == 255 && red == 0)
        {
            return blue + 512;
        }
        else if (blue == 255 && red == 0)
        {
            return 255 - green + 768;
        }
        else if (blue == 255 && green == 0)
        {
            return red + 1024;
        }
        else if (red == 255 && green == 0)
        {
            return 255 - blue + 1280;
        }

        // Any colour off the loop, such as white or grey, falls through to 1535.
        return 1535;
    }

    public static Color GetColor(int val)
    {
        // Example: 600 gives bank 2, index 88, which is the colour (0,255,88)/255.
        int bank = val / 256;
        int index = val % 256;

        // For values above 1535 or below 0, no bank matches, so these defaults stand and the
        // result is white.
        float r = 255;
        float g = 255;
        float b = 255;

        if (bank == 0)
        {
            r = 255;
            g = index;
            b = 0;
        }
        else if (bank == 1)
        {
            r = 255 - index;
            g = 255;
            b = 0;
        }
        else if (bank == 2)
        {
            r = 0;
            g = 255;
            b = index;
        }
        else if (bank == 3)
        {
            r = 0;
            g = 255 - index;
            b = 255;
        }
        else if (bank == 4)
        {
            r = index;
            g = 0;
            b = 255;
        }
        else if (bank == 5)
        {
            r = 255;
            g = 0;
            b = 255 - index;
        }

        return new Color(r / 255, g / 255, b / 255);
    }
}
