/*
 * Kinds of image source, numbered 0 to 7 in declared order.
 */
namespace PelsaVan.Drawing
{
    public enum ImageSourceType
    {
        GifData, 
        MetaImage, Bitmap32bpp, BitmapIndexed, SystemImage,
        ChartCreator2D, ChartCreator3D, Graphics3D
    }
}
