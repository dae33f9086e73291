// How ResizeTexture.ResizeSourceTexture samples the source: nearest pixel, bilinear, or the
// average of the source pixels one destination pixel covers.
public enum ImageFilterMode
{
    Nearest,
    Biliner,
    Average
}
