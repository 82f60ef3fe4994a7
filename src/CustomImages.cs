/*
 * Keeps custom unit images in 326 slots and copies each one into a tile of one of two atlas
 * textures held by GameSpace.instance, with UVs normalized by ATLASWIDTH and ATLASHEIGHT. The
 * constructor fills uvsDict, mapping each upper-cased name in customImageNames to its tile's
 * normalized rectangle, with pixel positions from GetTextureCoords. Loading, removing and reading
 * from XML all go through SetUnitImage, which replaces the slot's texture and repaints its tile
 * through SetUnitImageInAtlas. Removal paints the tile opaque white. WriteXML and ReadXML
 * round-trip the filled slots as base64 PNG data in child nodes named "cu" plus the slot index.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class CustomImages
{
    private const float ATLASWIDTH = 2048;
    private const float ATLASHEIGHT = 2048;
    /// <summary>
    /// Tiles per atlas: 90 of 64 px, 45 of 128 px and 28 of 256 px. Slot indices from 163 up belong
    /// to the second atlas and reuse the same tile layout after subtracting 163.
    /// </summary>
    private const int MAXIMAGES = 163;

    private List<Texture2D> customUnitImages;
    /// <summary>
    /// Holds 331 names: five fixed ones, 163 names for the first atlas, then 163 "pp" names for the
    /// second. A name at position j from 5 up uses tile j - 5, minus 163 when that is 163 or more.
    /// </summary>
    public string[] customImageNames = 
    {"None","Default","CustomEmitter","CustomSporeTower","CustomRunnerNest",
     "Custom0","Custom1","Custom2","Custom3","Custom4","Custom5","Custom6","Custom7","Custom8","Custom9",
     "Custom10","Custom11","Custom12","Custom13","Custom14","Custom15","Custom16","Custom17","Custom18","Custom19",
     "Custom20","Custom21","Custom22","Custom23","Custom24","Custom25","Custom26","Custom27","Custom28","Custom29",
     "Custom30","Custom31","Custom32","Custom33","Custom34","Custom35","Custom36","Custom37","Custom38","Custom39",
     "Custom40","Custom41","Custom42","Custom43","Custom44","Custom45","Custom46","Custom47","Custom48","Custom49",
     "Custom50","Custom51","Custom52","Custom53","Custom54","Custom55","Custom56","Custom57","Custom58","Custom59",
     "Custom60","Custom61","Custom62","Custom63","Custom64","Custom65","Custom66","Custom67","Custom68","Custom69",
     "Custom70","Custom71","Custom72","Custom73","Custom74","Custom75","Custom76","Custom77","Custom78","Custom79",
     "Custom80","Custom81","Custom82","Custom83","Custom84","Custom85","Custom86","Custom87","Custom88","Custom89",
     "Custom0_128","Custom1_128","Custom2_128","Custom3_128","Custom4_128","Custom5_128","Custom6_128","Custom7_128",
     "Custom8_128","Custom9_128","Custom10_128","Custom11_128","Custom12_128","Custom13_128","Custom14_128",
     "Custom15_128","Custom16_128","Custom17_128","Custom18_128","Custom19_128","Custom20_128","Custom21_128",
     "Custom22_128","Custom23_128","Custom24_128","Custom25_128","Custom26_128","Custom27_128","Custom28_128",
     "Custom29_128","Custom30_128","Custom31_128","Custom32_128","Custom33_128","Custom34_128","Custom35_128",
     "Custom36_128","Custom37_128","Custom38_128","Custom39_128","Custom40_128","Custom41_128","Custom42_128",
     "Custom43_128","Custom44_128",
     "Custom0_256","Custom1_256","Custom2_256","Custom3_256","Custom4_256","Custom5_256","Custom6_256","Custom7_256",
     "Custom8_256","Custom9_256","Custom10_256","Custom11_256","Custom12_256","Custom13_256","Custom14_256",
     "Custom15_256","Custom16_256","Custom17_256","Custom18_256","Custom19_256","Custom20_256","Custom21_256",
     "Custom22_256","Custom23_256","Custom24_256","Custom25_256","Custom26_256","Custom27_256",
     "Custom0pp","Custom1pp","Custom2pp","Custom3pp",
     "Custom4pp","Custom5pp","Custom6pp","Custom7pp",
     "Custom8pp","Custom9pp","Custom10pp","Custom11pp",
     "Custom12pp","Custom13pp","Custom14pp","Custom15pp",
     "Custom16pp","Custom17pp","Custom18pp","Custom19pp",
     "Custom20pp","Custom21pp","Custom22pp","Custom23pp",
     "Custom24pp","Custom25pp","Custom26pp","Custom27pp",
     "Custom28pp","Custom29pp","Custom30pp","Custom31pp",
     "Custom32pp","Custom33pp","Custom34pp","Custom35pp",
     "Custom36pp","Custom37pp","Custom38pp","Custom39pp",
     "Custom40pp","Custom41pp","Custom42pp","Custom43pp",
     "Custom44pp","Custom45pp","Custom46pp","Custom47pp",
     "Custom48pp","Custom49pp","Custom50pp","Custom51pp",
     "Custom52pp","Custom53pp","Custom54pp","Custom55pp",
     "Custom56pp","Custom57pp","Custom58pp","Custom59pp",
     "Custom60pp","Custom61pp","Custom62pp","Custom63pp",
     "Custom64pp","Custom65pp","Custom66pp","Custom67pp",
     "Custom68pp","Custom69pp","Custom70pp","Custom71pp",
     "Custom72pp","Custom73pp","Custom74pp","Custom75pp",
     "Custom76pp","Custom77pp","Custom78pp","Custom79pp",
     "Custom80pp","Custom81pp","Custom82pp","Custom83pp",
     "Custom84pp","Custom85pp","Custom86pp","Custom87pp",
     "Custom88pp","Custom89pp",
     "Custom0_128pp","Custom1_128pp","Custom2_128pp","Custom3_128pp","Custom4_128pp","Custom5_128pp","Custom6_128pp",
     "Custom7_128pp","Custom8_128pp",
     "Custom9_128pp","Custom10_128pp","Custom11_128pp","Custom12_128pp","Custom13_128pp",
     "Custom14_128pp","Custom15_128pp","Custom16_128pp","Custom17_128pp",
     "Custom18_128pp","Custom19_128pp","Custom20_128pp",
     "Custom21_128pp","Custom22_128pp","Custom23_128pp",
     "Custom24_128pp","Custom25_128pp","Custom26_128pp",
     "Custom27_128pp","Custom28_128pp","Custom29_128pp",
     "Custom30_128pp","Custom31_128pp",
     "Custom32_128pp","Custom33_128pp","Custom34_128pp","Custom35_128pp","Custom36_128pp",
     "Custom37_128pp",
     "Custom38_128pp","Custom39_128pp","Custom40_128pp","Custom41_128pp","Custom42_128pp","Custom43_128pp","Custom44_128pp",
     "Custom0_256pp","Custom1_256pp","Custom2_256pp","Custom3_256pp","Custom4_256pp","Custom5_256pp","Custom6_256pp",
     "Custom7_256pp","Custom8_256pp",
     "Custom9_256pp","Custom10_256pp","Custom11_256pp",
     "Custom12_256pp","Custom13_256pp","Custom14_256pp",
     "Custom15_256pp","Custom16_256pp","Custom17_256pp",
     "Custom18_256pp","Custom19_256pp","Custom20_256pp",
     "Custom21_256pp","Custom22_256pp","Custom23_256pp",
     "Custom24_256pp",
     "Custom25_256pp","Custom26_256pp","Custom27_256pp"
    };

    /// <summary>
    /// Keys are upper-cased names. Values are tile rectangles in 0..1 atlas coordinates, not
    /// pixels.
    /// </summary>
    public Dictionary<string, Rect> uvsDict = new Dictionary<string, Rect>();

    public CustomImages()
    {
        // Every slot is pre-filled with null, so slots can be indexed by number before any image
        // is loaded.
        customUnitImages = new List<Texture2D>(MAXIMAGES * 2);
        for (int i = 0; i < MAXIMAGES * 2; i++)
        {
            customUnitImages.Add(null);
        }

        int j = 0;
        foreach (string s in customImageNames)
        {
            if (s == "None")
            {
                // No real tile; the negative position and zero size mark the "no image" case.
                uvsDict[s.ToUpper()] = new Rect(-1, -1, 0, 0);
            }
            else if (s == "Default")
            {
                // Row y = 3 holds the four fixed 64 px tiles at x = 3, 70, 137 and 204, a 67 px
                // step that leaves 3 px of padding.
                uvsDict[s.ToUpper()] = new Rect(3 / ATLASWIDTH, 3 / ATLASHEIGHT, 64 / ATLASWIDTH, 64 / ATLASHEIGHT);
            }
            else if (s == "CustomEmitter")
            {
                uvsDict[s.ToUpper()] = new Rect(70 / ATLASWIDTH, 3 / ATLASHEIGHT, 64 / ATLASWIDTH, 64 / ATLASHEIGHT);
            }
            else if (s == "CustomSporeTower")
            {
                uvsDict[s.ToUpper()] = new Rect(137 / ATLASWIDTH, 3 / ATLASHEIGHT, 64 / ATLASWIDTH, 64 / ATLASHEIGHT);
            }
            else if (s == "CustomRunnerNest")
            {
                uvsDict[s.ToUpper()] = new Rect(204 / ATLASWIDTH, 3 / ATLASHEIGHT, 64 / ATLASWIDTH, 64 / ATLASHEIGHT);
            }
            else if (j >= 5)
            {
                int x, y, width, height;
                // Example: j = 100 gives 95, named "Custom5_128". j = 268 gives 263, and
                // subtracting 163 leaves tile 100.
                int imageNumber = j - 5;
                if (imageNumber >= MAXIMAGES)
                {
                    imageNumber -= MAXIMAGES;
                }

                GetTextureCoords(imageNumber, out x, out y, out width, out height);
                // Example: tile 95 is at x 658, y 271, 128 px, which gives Rect(0.3213, 0.1323,
                // 0.0625, 0.0625).
                uvsDict[s.ToUpper()] = new Rect(x / ATLASWIDTH, y / ATLASHEIGHT, width / ATLASWIDTH, height / ATLASHEIGHT);
            }
            j++;
        }
    }
    /// <summary>
    /// Maps a tile number from 0 to 162 to its pixel rectangle. Rows 1 to 3 hold 30 tiles of 64 px
    /// on a 67 px step, the next three rows hold 15 tiles of 128 px on a 131 px step, and the last
    /// four rows hold 7 tiles of 256 px on a 259 px step. Row 0 is left to the fixed tiles.
    /// </summary>
    private void GetTextureCoords(int imageNumber, out int x, out int y, out int width, out int height)
    {
        if (imageNumber < 30)
        {
            x = 3 + (imageNumber) * 67;
            y = 3 + 67;
            width = 64;
            height = 64;
        }
        else if (imageNumber < 30 * 2)
        {
            x = 3 + (imageNumber - 30) * 67;
            y = 3 + 67 * 2;
            width = 64;
            height = 64;
        }
        else if (imageNumber < 30 * 3)
        {
            x = 3 + (imageNumber - 30 * 2) * 67;
            y = 3 + 67 * 3;
            width = 64;
            height = 64;
        }
        else if (imageNumber < 30 * 3 + 15)
        {
            // First 128 px row starts at y = 3 + 268 = 271. Tile 90 is at x = 3, and tile 104 ends
            // at x = 1965.
            x = 3 + (imageNumber - 30 * 3) * 131;
            y = 3 + 67 * 4;
            width = 128;
            height = 128;
        }
        else if (imageNumber < 30 * 3 + 15 * 2)
        {
            x = 3 + (imageNumber - 30 * 3 - 15) * 131;
            y = 3 + 67 * 4 + 131;
            width = 128;
            height = 128;
        }
        else if (imageNumber < 30 * 3 + 15 * 3)
        {
            x = 3 + (imageNumber - 30 * 3 - 15 * 2) * 131;
            y = 3 + 67 * 4 + 131 * 2;
            width = 128;
            height = 128;
        }
        else if (imageNumber < 30 * 3 + 15 * 3 + 7)
        {
            // The 256 px rows start at y = 664, and their tiles run from 135 to 162. The last row,
            // at y = 1441, ends at 1697.
            x = 3 + (imageNumber - 30 * 3 - 45) * 259;
            y = 3 + 67 * 4 + 131 * 3;
            width = 256;
            height = 256;
        }
        else if (imageNumber < 30 * 3 + 15 * 3 + 7 * 2)
        {
            x = 3 + (imageNumber - 30 * 3 - 15 * 3 - 7) * 259;
            y = 3 + 67 * 4 + 131 * 3 + 259;
            width = 256;
            height = 256;
        }
        else if (imageNumber < 30 * 3 + 15 * 3 + 7 * 3)
        {
            x = 3 + (imageNumber - 30 * 3 - 15 * 3 - 7 * 2) * 259;
            y = 3 + 67 * 4 + 131 * 3 + 259 * 2;
            width = 256;
            height = 256;
        }
        else if (imageNumber < 30 * 3 + 15 * 3 + 7 * 4)
        {
            x = 3 + (imageNumber - 30 * 3 - 15 * 3 - 7 * 3) * 259;
            y = 3 + 67 * 4 + 131 * 3 + 259 * 3;
            width = 256;
            height = 256;
        }
        else
        {
            // Tile numbers of 163 and above fall back to a 64 px rectangle at the atlas origin.
            x = 0;
            y = 0;
            width = 64;
            height = 64;
        }
    }

    public bool LoadUnitImage(int imageNumber, string fileName)
    {
        // A missing file returns false and leaves the slot and atlas untouched.
        if (!System.IO.File.Exists(fileName)) return false;
        SetUnitImage(imageNumber, System.IO.File.ReadAllBytes(fileName));
        return customUnitImages[imageNumber] != null;
    }

    public Texture2D GetUnitImage(int imageNumber)
    {
        return customUnitImages[imageNumber];
    }

    /// <summary>
    /// Matches names case-insensitively and returns a position in customImageNames, or -1. The
    /// position counts the five fixed names, so "Custom0" gives 5.
    /// </summary>
    public int GetIndexFromName(string name)
    {
        for (int i = 0; i < customImageNames.Length; i++)
        {
            if (customImageNames[i].ToUpper() == name.ToUpper())
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the list itself, not a copy, so changes made through it affect the stored slots.
    /// </summary>
    public List<Texture2D> GetUnitImages()
    {
        return customUnitImages;
    }
    /// <summary>
    /// Clears the slot and paints its atlas tile white.
    /// </summary>
    public void RemoveUnitImage(int imageNumber)
    {
        SetUnitImage(imageNumber, null);
    }
    private void SetUnitImage(int imageNumber, byte[] data)
    {
        // The previous texture is destroyed before replacement so it is not left alive after the
        // slot stops referring to it.
        if (customUnitImages[imageNumber] != null)
        {
            UnityEngine.Object.Destroy(customUnitImages[imageNumber]);
            Resources.UnloadUnusedAssets();
        }

        Texture2D img = null;
        if (data != null)
        {
            // Starts as a 2×2 texture with mipmaps. LoadImage resizes it to the decoded image's
            // size.
            img = new Texture2D(2, 2, TextureFormat.ARGB32, true);
            if (img.LoadImage(data))
            {
                customUnitImages[imageNumber] = img;
            }
            // The atlas is written from img whatever the outcome of LoadImage.
            SetUnitImageInAtlas(imageNumber, img);
        }
        else
        {
            customUnitImages[imageNumber] = null;
            // The tile size follows the slot's index within its atlas. Example: slot 253 gives 90,
            // which needs a 128 px blank.
            if (imageNumber % MAXIMAGES < 30 * 3)
            {
                img = new Texture2D(64, 64, TextureFormat.ARGB32, true);
            }
            else if (imageNumber % MAXIMAGES < 30 * 3 + 15 * 3)
            {
                img = new Texture2D(128, 128, TextureFormat.ARGB32, true);
            }
            else
            {
                img = new Texture2D(256, 256, TextureFormat.ARGB32, true);
            }
            // Fills the blank with opaque white so that the tile is overwritten completely.
            for (int y = 0; y < img.height; y++)
            {
                for (int x = 0; x < img.width; x++)
                {
                    img.SetPixel(x, y, new Color(1, 1, 1, 1));
                }
            }
            SetUnitImageInAtlas(imageNumber, img);
            // The blank is only a pixel source for the atlas copy, so it is destroyed right after.
            UnityEngine.Object.Destroy(img);
            Resources.UnloadUnusedAssets();
        }
    }

    private void SetUnitImageInAtlas(int imageNumber, Texture2D tex)
    {
        Texture2D atlas;
        // Slots 0 to 162 go to customImageAtlas, and slots 163 to 325 go to customImagePPAtlas.
        if (imageNumber < MAXIMAGES)
        {
            atlas = GameSpace.instance.customImageAtlas;
        }
        else
        {
            atlas = GameSpace.instance.customImagePPAtlas;
        }

        try
        {
            int x, y, width, height;
            GetTextureCoords(imageNumber < MAXIMAGES ? imageNumber : imageNumber - MAXIMAGES, out x, out y, out width, out height);

            Color[] pixels = new Color[width * height];
            for (int py = 0; py < height; py++)
            {
                for (int px = 0; px < width; px++)
                {
                    // Samples the source at pixel centres with bilinear filtering, so a source of
                    // any size is scaled to the tile. Example: with width 64, px 0 samples u =
                    // 0.0078.
                    pixels[py * width + px] = tex.GetPixelBilinear((px + 0.5f) / width, (py + 0.5f) / height);
                }
            }
            // Apply uploads the whole atlas on every call, so loading many images repeats the
            // upload once per image.
            atlas.SetPixels(x, y, width, height, pixels);
            atlas.Apply();
        }
        catch (Exception ex)
        {
            // Any failure, such as reading an unreadable source texture, is only logged, and the
            // call returns normally.
            Debug.Log(ex.Message);
        }
    }

    public void WriteXML(XmlNode doc)
    {
        XmlElement node = XMLHelper.WriteNode(doc, "CustomImages");

        for (int i = 0; i < customUnitImages.Count; i++)
        {
            if (customUnitImages[i] != null)
            {
                // Stores each filled slot as PNG data encoded in base64. Empty slots write no
                // node, so ReadXML leaves them as they are.
                XMLHelper.WriteNode(node, "cu" + i, XMLHelper.EncodeByteArrayTo64(customUnitImages[i].EncodeToPNG()));
            }
        }
    }

    public void ReadXML(XmlNode node)
    {
        // Uses an absolute XPath, so the node passed in only supplies the document, whatever its
        // position.
        XmlNode root = node.SelectSingleNode("/Game/CustomImages");
        if (root != null)
        {
            for (int i = 0; i < customUnitImages.Count; i++)
            {
                // Only slots that have a saved node are replaced. Slots already loaded but absent
                // from the XML keep their current images.
                if (XMLHelper.NodeExists(root, "cu" + i))
                {
                    byte[] arr = XMLHelper.DecodeByteArrayFrom64(XMLHelper.ReadStringNode(root, "cu" + i));
                    SetUnitImage(i, arr);
                }
            }
        }
    }
}
