/*
 * Turns PNG skin and cloak images into preview images returned as encoded bytes. Every public
 * method loads the image and derives a whole-number scale factor from its width divided by 64. It
 * then crops fixed rectangles measured in 64-pixel skin units. Apart from GetCloak, each method
 * composes those crops on a new Rgba32 canvas. GetHead lays the face's second layer over the face,
 * and GetFront and GetBack lay out head, body, arms and legs as a flat figure 16 units wide and 32
 * tall. Each result is then upscaled by a whole-number factor near the requested width, through
 * GetScaleSize, and encoded to a byte array.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System;
using System.IO;
using Point = SixLabors.ImageSharp.Point;
using Rectangle = SixLabors.ImageSharp.Rectangle;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// Declared abstract and holds only static members, so callers never create it and no state is kept
/// between calls.
/// </summary>
public abstract class SkinViewer
{
    /// <summary>
    /// When the file is missing this returns an empty array rather than throwing. A file that
    /// exists but fails to decode still throws from Image.Load.
    /// </summary>
    public static byte[] GetHead(string skinPath, int size)
    {
        if (!File.Exists(skinPath))
            return [];

        using Image inputImage = Image.Load(Client.Security.PngOnlyImage.Options, skinPath);
        return GetHeadInternal(inputImage, size);
    }

    /// <summary>
    /// Unlike the path overload, this has no empty-result case: a stream that does not decode
    /// throws from Image.Load.
    /// </summary>
    public static byte[] GetHead(Stream skinStream, int size)
    {
        using Image inputImage = Image.Load(Client.Security.PngOnlyImage.Options, skinStream);
        return GetHeadInternal(inputImage, size);
    }

    private static byte[] GetHeadInternal(Image inputImage, int size)
    {
        // Integer division: a 64-wide skin gives 1, a 128-wide one gives 2. Widths under 64 give
        // 0, which yields empty crop rectangles, and in GetFront and GetBack a division by zero in
        // hasSeparateLimbs.
        int scaleFactor = inputImage.Width / 64;
        // The face of the head is the 8x8-unit square at (8,8); at scale 2 that is the 16x16-pixel
        // square at (16,16).
        Rectangle cropRectBase = new Rectangle(8 * scaleFactor, 8 * scaleFactor, 8 * scaleFactor, 8 * scaleFactor);
        // The face's second layer sits at (40,8) and has the same size, so both crops line up
        // pixel for pixel on the canvas.
        Rectangle cropRectOverlay = new Rectangle(40 * scaleFactor, 8 * scaleFactor, 8 * scaleFactor, 8 * scaleFactor);

        using Image croppedBase = inputImage.Clone(ctx => ctx.Crop(cropRectBase));
        using Image croppedOverlay = inputImage.Clone(ctx => ctx.Crop(cropRectOverlay));

        using Image<Rgba32> combinedImage = new Image<Rgba32>(croppedBase.Width, croppedBase.Height);

        // The base is drawn first and the overlay over it at full opacity, so the face shows
        // through transparent overlay pixels. Swapping the two calls would hide the overlay
        // wherever the base is opaque.
        combinedImage.Mutate(ctx =>
        {
            ctx.DrawImage(croppedBase, new Point(0, 0), 1f);
            ctx.DrawImage(croppedOverlay, new Point(0, 0), 1f);
        });

        // The crop is 8 units wide, so size 64 on a 64-wide skin gives a scale of 64/8 = 8 and a
        // 64x64 result.
        return ResizeImage(size, inputImage, combinedImage)
            .ToArray();
    }

    private static int GetScaleSize(double size, int croppedImageWidth)
    {
        // Divides and rounds to the nearest whole number, with ties going to even. Size 100 over
        // width 8 is 12.5, which gives 12, so the result is 96 wide, not 100. Size 3 over width 8
        // gives 0, which the callers treat as no resize.
        return Convert.ToInt32(Math.Round(size / croppedImageWidth));
    }

    /// <summary>
    /// Unlike GetHead(string), the path is not checked first, so a missing file makes Image.Load
    /// throw.
    /// </summary>
    public static byte[] GetCloak(string cloakPath, int size)
    {
        using Image cloak = Image.Load(Client.Security.PngOnlyImage.Options, cloakPath);
        int scaleFactor = cloak.Width / 64;
        // Keeps the top-left 11 by 17 units of the cloak texture. A 64-wide cloak gives an 11x17
        // crop, and size 44 then rounds 44/11 to a scale of 4, giving 44x68.
        Rectangle cropRectBase = new Rectangle(0, 0, 11 * scaleFactor, 17 * scaleFactor);
        Image croppedBase = cloak.Clone(ctx => ctx.Crop(cropRectBase));
        return ResizeImage(size, cloak, croppedBase)
            .ToArray();
    }

    /// <summary>
    /// Crops the front face of each body part and lays the parts out as a standing figure. The
    /// result is always encoded as PNG through PngEncoder, without reading the loaded image's
    /// format.
    /// </summary>
    public static byte[] GetFront(Stream skinStream, int size)
    {
        using Image inputImage = Image.Load(Client.Security.PngOnlyImage.Options, skinStream);
        int scaleFactor = inputImage.Width / 64;
        // Height is measured in skin units: e.g. 128x128 gives 64, so true; 64x32 gives 32, so
        // false.
        bool hasSeparateLimbs = inputImage.Height / scaleFactor >= 64;
        Rectangle cropRectHead = new Rectangle(8 * scaleFactor, 8 * scaleFactor, 8 * scaleFactor, 8 * scaleFactor);
        // Each rectangle is in skin units multiplied by scaleFactor. The body front is 8x12 units
        // at (20,20), and each arm and leg is 4x12 units.
        Rectangle cropRectBody = new Rectangle(20 * scaleFactor, 20 * scaleFactor, 8 * scaleFactor, 12 * scaleFactor);
        Rectangle cropRectLeftLeg = new Rectangle(4 * scaleFactor, 20 * scaleFactor, 4 * scaleFactor, 12 * scaleFactor);
        Rectangle cropRectLeftArm = new Rectangle(44 * scaleFactor, 20 * scaleFactor, 4 * scaleFactor, 12 * scaleFactor);
        // These two regions are read only when hasSeparateLimbs holds. Otherwise the other leg and
        // arm are mirrored horizontally to stand in for them.
        Rectangle cropRectRightLeg = new Rectangle(20 * scaleFactor, 52 * scaleFactor, 4 * scaleFactor, 12 * scaleFactor);
        Rectangle cropRectRightArm = new Rectangle(36 * scaleFactor, 52 * scaleFactor, 4 * scaleFactor, 12 * scaleFactor);
        Rectangle cropRectSecondLayerHead = new Rectangle(40 * scaleFactor, 8 * scaleFactor, 8 * scaleFactor, 8 * scaleFactor);

        using Image croppedHead = inputImage.Clone(ctx => ctx.Crop(cropRectHead));
        using Image croppedBody = inputImage.Clone(ctx => ctx.Crop(cropRectBody));
        using Image croppedLeftLeg = inputImage.Clone(ctx => ctx.Crop(cropRectLeftLeg));
        using Image croppedLeftArm = inputImage.Clone(ctx => ctx.Crop(cropRectLeftArm));
        using Image croppedRightLeg = hasSeparateLimbs
            ? inputImage.Clone(ctx => ctx.Crop(cropRectRightLeg))
            : croppedLeftLeg.Clone(x => x.Flip(FlipMode.Horizontal));
        using Image croppedRightArm = hasSeparateLimbs
            ? inputImage.Clone(ctx => ctx.Crop(cropRectRightArm))
            : croppedLeftArm.Clone(x => x.Flip(FlipMode.Horizontal));
        using Image croppedSecondLayerHead = inputImage.Clone(ctx => ctx.Crop(cropRectSecondLayerHead));

        // Combine images
        int totalWidth = croppedLeftArm.Width * 2 + croppedBody.Width;
        // At scale 1 the figure is 4+8+4 = 16 wide and 8+12+12 = 32 tall: a head row, a
        // body-and-arms row and a legs row.
        int totalHeight = croppedHead.Height + croppedBody.Height + croppedLeftArm.Height;
        // The new canvas starts with all-zero, fully transparent pixels, so the gaps beside the
        // head and legs stay transparent.
        Image<Rgba32> combinedImage = new Image<Rgba32>(totalWidth, totalHeight);

        combinedImage.Mutate(context =>
        {
            // Head and body start one arm width in (x = 4 at scale 1), leaving room for one arm at
            // x 0 and the other at x 12.
            Rectangle head = new Rectangle(croppedLeftArm.Width, 0, croppedHead.Width, croppedHead.Height);
            Rectangle body = new Rectangle(head.X, croppedHead.Height, croppedBody.Width, croppedBody.Height);

            Rectangle leftArm = new Rectangle(0, body.Y, croppedLeftArm.Width, croppedLeftArm.Height);
            Rectangle rightArm = new Rectangle(leftArm.Width + body.Width, leftArm.Y, leftArm.Width, leftArm.Height);

            // The legs share the row under the body at y = 20 units, with the second leg placed
            // directly after the first at x = 8.
            Rectangle leftLeg = new Rectangle(leftArm.Width, head.Height + body.Height, croppedLeftLeg.Width,
                croppedLeftLeg.Height);
            Rectangle rightLeg = new Rectangle(leftArm.Width + leftLeg.Width, head.Height + body.Height, leftLeg.Width,
                leftLeg.Height);

            context.DrawImage(croppedHead, new Point(head.X, head.Y), 1f);
            context.DrawImage(croppedBody, new Point(body.X, body.Y), 1f);
            context.DrawImage(croppedLeftArm, new Point(leftArm.X, leftArm.Y), 1f);
            context.DrawImage(croppedRightArm, new Point(rightArm.X, rightArm.Y), 1f);
            context.DrawImage(croppedLeftLeg, new Point(leftLeg.X, leftLeg.Y), 1f);
            context.DrawImage(croppedRightLeg, new Point(rightLeg.X, rightLeg.Y), 1f);
            // The second head layer is drawn last so it covers the base head; drawing it earlier
            // would let the base head hide it.
            context.DrawImage(croppedSecondLayerHead, new Point(head.X, head.Y), 1f);
        });

        // When size already equals the width, the figure keeps its size. Size 64 on the 16-wide
        // figure gives a scale of 4 and a 64x128 image.
        if (size != combinedImage.Width)
        {
            int scaleSize = GetScaleSize(size, combinedImage.Width);
            if (scaleSize != 0)
            {
                combinedImage = combinedImage.Clone(ctx => ctx.Resize(
                    combinedImage.Width * scaleSize,
                    combinedImage.Height * scaleSize,
                    KnownResamplers.Box));
            }
        }

        using MemoryStream memoryStream = new MemoryStream();
        combinedImage.Save(memoryStream, new SixLabors.ImageSharp.Formats.Png.PngEncoder());
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Builds the same layout as GetFront from the back face of each part: the head is taken at
    /// (24,8) and the body at (32,20).
    /// </summary>
    public static byte[] GetBack(string skinPath, int size, bool includeCloak = false)
    {
        using Image skin = Image.Load(Client.Security.PngOnlyImage.Options, skinPath);
        Image? cloak = null;
        int skinScaleFactor = skin.Width / 64;
        int cloakScaleFactor = cloak?.Width >= 64 ? cloak.Width / 64 : 1;
        bool isBiggerCloak = cloakScaleFactor > skinScaleFactor;

        bool hasSeparateLimbs = skin.Height / skinScaleFactor >= 64;
        Rectangle cropRectHead = new Rectangle(24 * skinScaleFactor, 8 * skinScaleFactor, 8 * skinScaleFactor,
            8 * skinScaleFactor);
        Rectangle cropRectBody = new Rectangle(32 * skinScaleFactor, 20 * skinScaleFactor, 8 * skinScaleFactor,
            12 * skinScaleFactor);
        Rectangle cropRectRightLeg = new Rectangle(12 * skinScaleFactor, 20 * skinScaleFactor, 4 * skinScaleFactor,
            12 * skinScaleFactor);
        Rectangle cropRectRightArm = new Rectangle(52 * skinScaleFactor, 20 * skinScaleFactor, 4 * skinScaleFactor,
            12 * skinScaleFactor);
        Rectangle cropRectLeftLeg = new Rectangle(28 * skinScaleFactor, 52 * skinScaleFactor, 4 * skinScaleFactor,
            12 * skinScaleFactor);
        Rectangle cropRectLeftArm = new Rectangle(44 * skinScaleFactor, 52 * skinScaleFactor, 4 * skinScaleFactor,
            12 * skinScaleFactor);

        Image croppedHead = skin.Clone(ctx => ctx.Crop(cropRectHead));
        Image croppedBody = skin.Clone(ctx => ctx.Crop(cropRectBody));
        Image croppedRightLeg = skin.Clone(ctx => ctx.Crop(cropRectRightLeg));
        Image croppedRightArm = skin.Clone(ctx => ctx.Crop(cropRectRightArm));
        // Here the limbs in the upper half are the right ones, and on short skins the left ones
        // are mirrored from them.
        Image croppedLeftLeg = hasSeparateLimbs
            ? skin.Clone(ctx => ctx.Crop(cropRectLeftLeg))
            : croppedRightLeg.Clone(x => x.Flip(FlipMode.Horizontal));
        Image croppedLeftArm = hasSeparateLimbs
            ? skin.Clone(ctx => ctx.Crop(cropRectLeftArm))
            : croppedRightArm.Clone(x => x.Flip(FlipMode.Horizontal));
        if (isBiggerCloak)
        {
            croppedHead = ResizeImage(croppedHead, cloakScaleFactor);
            croppedBody = ResizeImage(croppedBody, cloakScaleFactor);
            croppedLeftLeg = ResizeImage(croppedLeftLeg, cloakScaleFactor);
            croppedRightLeg = ResizeImage(croppedRightLeg, cloakScaleFactor);
            croppedLeftArm = ResizeImage(croppedLeftArm, cloakScaleFactor);
            croppedRightArm = ResizeImage(croppedRightArm, cloakScaleFactor);
        }

        Image? croppedCloak = null;
        if (includeCloak && cloak is not null)
        {
            Rectangle cropCloak = new Rectangle(0, 0, 11 * cloakScaleFactor, 17 * cloakScaleFactor);

            // The cloak crop is stretched to the body's exact size so that, drawn at the body's
            // origin, it covers the body and nothing else.
            croppedCloak = cloak.Clone(ctx => ctx.Crop(cropCloak))
                .Clone(ctx => ctx.Resize(croppedBody.Width, croppedBody.Height, KnownResamplers.Box));
        }

        // Combine images
        int totalWidth = croppedLeftArm.Width * 2 + croppedBody.Width;
        int totalHeight = croppedHead.Height + croppedBody.Height + croppedLeftArm.Height;
        Image<Rgba32> combinedImage = new Image<Rgba32>(totalWidth, totalHeight);

        combinedImage.Mutate(context =>
        {
            Rectangle head = new Rectangle(croppedLeftArm.Width, 0, croppedHead.Width, croppedHead.Height);
            Rectangle body = new Rectangle(head.X, croppedHead.Height, croppedBody.Width, croppedBody.Height);

            Rectangle leftArm = new Rectangle(0, body.Y, croppedLeftArm.Width, croppedLeftArm.Height);
            Rectangle rightArm = new Rectangle(leftArm.Width + body.Width, leftArm.Y, leftArm.Width, leftArm.Height);

            Rectangle leftLeg = new Rectangle(leftArm.Width, head.Height + body.Height, croppedLeftLeg.Width,
                croppedLeftLeg.Height);
            Rectangle rightLeg = new Rectangle(leftArm.Width + leftLeg.Width, head.Height + body.Height, leftLeg.Width,
                leftLeg.Height);

            context.DrawImage(croppedHead, new Point(head.X, head.Y), 1f);
            context.DrawImage(croppedBody, new Point(body.X, body.Y), 1f);
            context.DrawImage(croppedLeftArm, new Point(leftArm.X, leftArm.Y), 1f);
            context.DrawImage(croppedRightArm, new Point(rightArm.X, rightArm.Y), 1f);
            context.DrawImage(croppedLeftLeg, new Point(leftLeg.X, leftLeg.Y), 1f);
            context.DrawImage(croppedRightLeg, new Point(rightLeg.X, rightLeg.Y), 1f);
            if (croppedCloak is not null)
            {
                // Drawn after every other part, so the cloak sits on top of the body.
                context.DrawImage(croppedCloak, new Point(body.X, body.Y), 1f);
            }
        });

        using MemoryStream memoryStream = new MemoryStream();
        if (skin.Metadata.DecodedImageFormat is not null)
        {
            combinedImage.Save(memoryStream, skin.Metadata.DecodedImageFormat);
        }
        else
        {
            combinedImage.Save(memoryStream, new SixLabors.ImageSharp.Formats.Png.PngEncoder());
        }

        // Scaling works as in GetFront: size 32 on the 16-wide figure gives a scale of 2 and a
        // 32x64 result.
        if (size != combinedImage.Width)
        {
            int scaleSize = GetScaleSize(size, combinedImage.Width);
            if (scaleSize != 0)
            {
                combinedImage = combinedImage.Clone(ctx => ctx.Resize(
                    combinedImage.Width * scaleSize,
                    combinedImage.Height * scaleSize,
                    KnownResamplers.Box));
            }
        }

        using MemoryStream memoryStream2 = new MemoryStream();
        // The image is encoded in the format reported for the loaded skin, and the
        // DecodedFormatExtensions property below reports that as PNG.
        if (skin.Metadata.DecodedImageFormat is not null)
        {
            combinedImage.Save(memoryStream2, skin.Metadata.DecodedImageFormat);
        }
        else
        {
            combinedImage.Save(memoryStream2, new SixLabors.ImageSharp.Formats.Png.PngEncoder());
        }

        return memoryStream2.ToArray();
    }

    /// <summary>
    /// Multiplies both sides by a whole-number factor and returns a new image, leaving the input as
    /// it was.
    /// </summary>
    private static Image ResizeImage(Image image, int scaleFactor)
    {
        SixLabors.ImageSharp.Size size = image.Size();
        return image.Clone(ctx => ctx.Resize(
            size.Width * scaleFactor, size.Height * scaleFactor, KnownResamplers.Box));
    }

    /// <summary>
    /// Shared by GetHead and GetCloak. It scales the crop toward size based on the crop's own
    /// width, not the input's, then encodes it with the input's decoded format, or PNG when none is
    /// reported.
    /// </summary>
    private static MemoryStream ResizeImage(int size, Image inputImage, Image croppedImage)
    {
        // As on the other paths, a scale of 0 keeps the crop at its own size.
        if (size != croppedImage.Width)
        {
            int scaleSize = GetScaleSize(size, croppedImage.Width);
            if (scaleSize != 0)
            {
                croppedImage = croppedImage.Clone(ctx => ctx.Resize(
                    croppedImage.Width * scaleSize,
                    croppedImage.Height * scaleSize,
                    KnownResamplers.Box));
            }
        }

        using MemoryStream memoryStream = new MemoryStream();
        if (inputImage.Metadata.DecodedImageFormat is not null)
        {
            croppedImage.Save(memoryStream, inputImage.Metadata.DecodedImageFormat);
        }
        else
        {
            croppedImage.Save(memoryStream, new SixLabors.ImageSharp.Formats.Png.PngEncoder());
        }

        // The using declaration disposes the stream on return. Callers then call only ToArray,
        // which MemoryStream still allows after it is disposed.
        return memoryStream;
    }
}

/// <summary>
/// ImageSharp 2.1 keeps no decoded format in the metadata. Images here are loaded only through
/// PngOnlyImage.Options, which decodes PNG alone, so the decoded format is always PNG.
/// </summary>
file static class DecodedFormatExtensions
{
    /// <summary>
    /// This extension block adds an instance property to ImageMetadata. Where ImageMetadata has no
    /// member of that name, calls such as skin.Metadata.DecodedImageFormat resolve to it.
    /// </summary>
    extension(SixLabors.ImageSharp.Metadata.ImageMetadata metadata)
    {
        public SixLabors.ImageSharp.Formats.IImageFormat? DecodedImageFormat => SixLabors.ImageSharp.Formats.Png.PngFormat.Instance;
    }
}
