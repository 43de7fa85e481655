namespace Torralia.IO.Scripting.ASS
{
    using System;

    /// <summary>
    /// Determines what kinds of ASS override tags are allowed within a line.
    /// </summary>
    [Flags]
    public enum TagType
    {
        /// <summary>
        /// No operation.
        /// </summary>
        None = 0,
        /// <summary>
        /// The allowed tags include the alignment tag (a).
        /// </summary>
        Alignment = 1,
        /// <summary>
        /// The allowed tags include the alpha tags (alpha, 1a, 2a, and 3a).
        /// </summary>
        Alpha = 2,
        /// <summary>
        /// The allowed tags include the blur and edge tags (be and blur).
        /// </summary>
        BlurEdges = 4,
        /// <summary>
        /// The allowed tags include the border and shadow tags (xbord, ybord, xshad, and yshad).
        /// </summary>
        BorderAndShadow = 8,
        /// <summary>
        /// The allowed tags include the clipping tags (clip and iclip).
        /// </summary>
        Clipping = 16,
        /// <summary>
        /// The allowed tags include the colour tags (c, 1c, 2c, 3c, 4c, 2vc, and 3vc).
        /// </summary>
        Colour = 32,
        /// <summary>
        /// The allowed tags include the drawing tag (p).
        /// </summary>
        Drawing = 64,
        /// <summary>
        /// The allowed tags include the encoding tag (fe).
        /// </summary>
        Encoding = 128,
        /// <summary>
        /// The allowed tags include the fade tag (fad).
        /// </summary>
        Fade = 256,
        /// <summary>
        /// The allowed tags include the font name tag (fn).
        /// </summary>
        Font = 512,
        /// <summary>
        /// The allowed tags include the font style tags (b, i, s, u, fsp and fs).
        /// </summary>
        FontStyle = 1024,
        /// <summary>
        /// The allowed tags include the karaoke tags (k, K, kf and ko).
        /// </summary>
        Karaoke = 2048,
        /// <summary>
        /// The allowed tags include the origin tag (org).
        /// </summary>
        Origin = 4096,
        /// <summary>
        /// The allowed tags include the position and move tags (pos and move).
        /// </summary>
        PositionAndMove = 8192,
        /// <summary>
        /// The allowed tags include the reset tag (r).
        /// </summary>
        Restore = 16384,
        /// <summary>
        /// The allowed tags include the rotation tags (frx, fry, and frz).
        /// </summary>
        Rotation = 32768,
        /// <summary>
        /// The allowed tags include the scale tag (fscx and fscy).
        /// </summary>
        Scale = 65536,
        /// <summary>
        /// The allowed tags include the transition tag (t).
        /// </summary>
        Transition = 131072,
        /// <summary>
        /// The allowed tags include the wrapping tag (q).
        /// </summary>
        Wrapping = 262144,
        /// <summary>
        /// The allowed tags include the alignment tag (a) and the wrapping tag (q).
        /// </summary>
        AlignmentAndWrapping = Alignment | Wrapping,
        /// <summary>
        /// The allowed tags include the alpha, blur and edge, border and shadow, colour,
        /// encoding, font, font style, rotation and scale tags.
        /// </summary>
        Style = Font | Colour | Rotation | FontStyle | BorderAndShadow | BlurEdges | Alpha | Encoding | Scale,
        /// <summary>
        /// The allowed tags include every tag.
        /// </summary>
        All = Restore | Alpha | Drawing | PositionAndMove | Transition | Colour | Rotation | FontStyle | BorderAndShadow
            | BlurEdges | Clipping | Fade | Karaoke | Alignment | Wrapping | Encoding | Origin | Scale | Font,
    }
}
