/*
 * Names for the 48 ways to turn and mirror three axes, values 0 to 47, most of them with several
 * aliases. The value divided by 16 picks a group. The lowest bit picks one of the group's two axis
 * orders, and bits 1 to 3 pick one of eight sign combinations.
 */
namespace PelsaVan.Drawing
{
    public enum SpatialRotateFlip
    {
        None = 0,

        /// <summary>
        /// A 180-degree turn about one axis negates the other two, so each 180 name shares its
        /// value with a flip. RotateZ180FlipXY is 0 because the turn already flips X and Y.
        /// </summary>
        RotateZ180FlipXY = 0, RotateX180FlipYZ = 0, RotateY180FlipZX = 0,
        FlipZ = 14, RotateZ180FlipXYZ = 14, RotateX180FlipY = 14, RotateY180FlipX = 14,
        FlipX = 4, RotateZ180FlipY = 4, RotateX180FlipXYZ = 4, RotateY180FlipZ = 4,
        FlipY = 6, RotateZ180FlipX = 6, RotateX180FlipZ = 6, RotateY180FlipXYZ = 6,
        FlipXY = 2, RotateZ180 = 2, RotateX180FlipZX = 2, RotateY180FlipYZ = 2,
        FlipZX = 10, RotateZ180FlipYZ = 10, RotateX180FlipXY = 10, RotateY180 = 10,
        FlipYZ = 8, RotateZ180FlipZX = 8, RotateX180 = 8, RotateY180FlipXY = 8,
        FlipXYZ = 12, RotateZ180FlipZ = 12, RotateX180FlipX = 12, RotateY180FlipY = 12,

        /// <summary>
        /// Odd values 1 to 15 are quarter turns about Z. A 270 turn equals a 90 turn with X and Y
        /// flipped, so such pairs share a value.
        /// </summary>
        RotateZ090 = 1, RotateZ270FlipXY = 1, RotateZ270 = 3, RotateZ090FlipXY = 3,
        RotateZ090FlipX = 5, RotateZ270FlipY = 5, RotateZ270FlipX = 7, RotateZ090FlipY = 7,
        RotateZ090FlipZ = 15, RotateZ270FlipXYZ = 15, RotateZ270FlipZ = 13, RotateZ090FlipXYZ = 13,
        RotateZ090FlipZX = 11, RotateZ270FlipYZ = 11, RotateZ270FlipZX = 9, RotateZ090FlipYZ = 9,

        /// <summary>
        /// Even values 16 to 30 turn about X, and 32 to 46 turn about Y, paired the same way.
        /// </summary>
        RotateX090 = 16, RotateX270FlipYZ = 16, RotateX270 = 24, RotateX090FlipYZ = 24,
        RotateX090FlipY = 22, RotateX270FlipZ = 22, RotateX270FlipY = 30, RotateX090FlipZ = 30,
        RotateX090FlipX = 20, RotateX270FlipXYZ = 20, RotateX270FlipX = 28, RotateX090FlipXYZ = 28,
        RotateX090FlipXY = 18, RotateX270FlipZX = 18, RotateX270FlipXY = 26, RotateX090FlipZX = 26,

        RotateY090 = 32, RotateY270FlipZX = 32, RotateY270 = 42, RotateY090FlipZX = 42,
        RotateY090FlipZ = 46, RotateY270FlipX = 46, RotateY270FlipZ = 36, RotateY090FlipX = 36,
        RotateY090FlipY = 38, RotateY270FlipXYZ = 38, RotateY270FlipY = 44, RotateY090FlipXYZ = 44,
        RotateY090FlipYZ = 40, RotateY270FlipXY = 40, RotateY270FlipYZ = 34, RotateY090FlipXY = 34,

        /// <summary>
        /// Odd values 33 to 47 here and 17 to 31 below are the cyclic axis orders.
        /// </summary>
        RotateYZX = 41, RotateYZXFlipX = 45, RotateYZXFlipXY = 43, RotateYZXFlipXYZ = 37,
        RotateYZXFlipY = 47, RotateYZXFlipYZ = 33, RotateYZXFlipZ = 39, RotateYZXFlipZX = 35,

        RotateZXY = 17, RotateZXYFlipX = 21, RotateZXYFlipXY = 19, RotateZXYFlipXYZ = 29, RotateZXYFlipY = 23,
        RotateZXYFlipYZ = 25, RotateZXYFlipZ = 31, RotateZXYFlipZX = 27,

        /// <summary>
        /// The orders YXZ, XZY and ZYX add no new values: RotateYXZ is 5, the same as
        /// RotateZ090FlipX.
        /// </summary>
        RotateYXZ = 5, RotateYXZFlipX = 1, RotateYXZFlipXY = 7, RotateYXZFlipXYZ = 9, RotateYXZFlipY = 3,
        RotateYXZFlipYZ = 13, RotateYXZFlipZ = 11, RotateYXZFlipZX = 15,

        RotateXZY = 22, RotateXZYFlipX = 18, RotateXZYFlipXY = 20, RotateXZYFlipXYZ = 26, RotateXZYFlipY = 16,
        RotateXZYFlipYZ = 30, RotateXZYFlipZ = 24, RotateXZYFlipZX = 28,

        RotateZYX = 46, RotateZYXFlipX = 42, RotateZYXFlipXY = 44, RotateZYXFlipXYZ = 34, RotateZYXFlipY = 40,
        RotateZYXFlipYZ = 38, RotateZYXFlipZ = 32, RotateZYXFlipZX = 36,
    }
    
}
