using UnityEngine;

public class ResizeTexture : MonoBehaviour
{
    /// <summary>
    /// Resamples on the CPU into a new RGBA32 texture of round(sizeX) by round(sizeY), without
    /// mipmaps. Only mip 0 of the source is read, so the source must be readable.
    /// </summary>
    public static Texture2D ResizeSourceTexture(Texture2D pSource, ImageFilterMode pFilterMode, float sizeX, float sizeY)
    {


        //*** Get All the source pixels
        Color[] aSourceColor = pSource.GetPixels(0);
        Vector2 vSourceSize = new Vector2(pSource.width, pSource.height);

        //*** Calculate New Size
        float xWidth = Mathf.RoundToInt(sizeX);
        float xHeight = Mathf.RoundToInt(sizeY);

        //*** Make New
        Texture2D oNewTex = new Texture2D((int)xWidth, (int)xHeight, TextureFormat.RGBA32, false);

        //*** Make destination array
        int xLength = (int)xWidth * (int)xHeight;
        Color[] aColor = new Color[xLength];

        // This is how many source pixels one destination pixel covers. For example, a 512-wide
        // source scaled to 128 gives 4. Only the Average mode uses it, as its window size.
        Vector2 vPixelSize = new Vector2(vSourceSize.x / xWidth, vSourceSize.y / xHeight);

        //*** Loop through destination pixels and process
        Vector2 vCenter = new Vector2();
        for (var i = 0; i < xLength; i++)
        {
            //*** Figure out x&y
            float xX = (float)i%xWidth;
            // The index runs row by row (i = y * width + x), which is the order GetPixels and
            // SetPixels use.
            float xY = Mathf.Floor(i/xWidth);

            //*** Calculate Center
            vCenter.x = (xX/xWidth)*vSourceSize.x;
            // This maps the destination pixel's corner, not its middle, into source space. For
            // example, x = 10 of 128 over a 512-wide source gives 40.
            vCenter.y = (xY/xHeight)*vSourceSize.y;



            //*** Do Based on mode
            //*** Nearest neighbour (testing)
            if (pFilterMode == ImageFilterMode.Nearest)
            {

                //*** Nearest neighbour (testing)
                // Rounding up past the last row or column stays on it.
                vCenter.x = Mathf.Min(Mathf.Round(vCenter.x), vSourceSize.x - 1);
                vCenter.y = Mathf.Min(Mathf.Round(vCenter.y), vSourceSize.y - 1);

                //*** Calculate source index
                int xSourceIndex = (int)((vCenter.y * vSourceSize.x) + vCenter.x);

                //*** Copy Pixel
                aColor[i] = aSourceColor[xSourceIndex];
            }


            //*** Bilinear
            else if (pFilterMode == ImageFilterMode.Biliner)
            {

                //*** Get Ratios
                float xRatioX = vCenter.x - Mathf.Floor(vCenter.x);
                // The fractional parts become the lerp weights between neighbouring source pixels.
                float xRatioY = vCenter.y - Mathf.Floor(vCenter.y);

                //*** Get Pixel index's; the far neighbour stays on the last row or column
                float xCeilX = Mathf.Min(Mathf.Ceil(vCenter.x), vSourceSize.x - 1);
                float xCeilY = Mathf.Min(Mathf.Ceil(vCenter.y), vSourceSize.y - 1);
                int xIndexTL = (int)((Mathf.Floor(vCenter.y) * vSourceSize.x) + Mathf.Floor(vCenter.x));
                int xIndexTR = (int)((Mathf.Floor(vCenter.y) * vSourceSize.x) + xCeilX);
                int xIndexBL = (int)((xCeilY * vSourceSize.x) + Mathf.Floor(vCenter.x));
                int xIndexBR = (int)((xCeilY * vSourceSize.x) + xCeilX);


                //*** Calculate Color
                aColor[i] = Color.Lerp(
                    Color.Lerp(aSourceColor[xIndexTL], aSourceColor[xIndexTR], xRatioX),
                    Color.Lerp(aSourceColor[xIndexBL], aSourceColor[xIndexBR], xRatioX),
                    xRatioY
                    );
            }



            //*** Average
            else if (pFilterMode == ImageFilterMode.Average)
            {

                //*** Calculate grid around point
                int xXFrom = (int)Mathf.Max(Mathf.Floor(vCenter.x - (vPixelSize.x * 0.5f)), 0);
                // The window is clamped to the source, so edge pixels average fewer samples. For
                // example, at centre 40 with pixel size 4, the columns are 38 to 41, because To is
                // exclusive.
                int xXTo = (int)Mathf.Min(Mathf.Ceil(vCenter.x + (vPixelSize.x * 0.5f)), vSourceSize.x);
                int xYFrom = (int)Mathf.Max(Mathf.Floor(vCenter.y - (vPixelSize.y * 0.5f)), 0);
                int xYTo = (int)Mathf.Min(Mathf.Ceil(vCenter.y + (vPixelSize.y * 0.5f)), vSourceSize.y);

                //*** Loop and accumulate
                Color oColorTemp = new Color();
                // This counts the samples actually added, so the clamped edge windows divide by
                // their own size.
                float xGridCount = 0;
                for (int iy = xYFrom; iy < xYTo; iy++)
                {
                    for (int ix = xXFrom; ix < xXTo; ix++)
                    {

                        //*** Get Color
                        oColorTemp += aSourceColor[(int)(((float)iy*vSourceSize.x) + ix)];

                        //*** Sum
                        xGridCount++;
                    }
                }

                //*** Average Color
                aColor[i] = oColorTemp/xGridCount;
            }

        }

        //*** Set Pixels
        oNewTex.SetPixels(aColor);
        oNewTex.Apply();

        //*** Return
        return oNewTex;
    }
}
