/*
 * Saves a viewer rotation permanently and reports the outcome as a success flag plus a localized
 * message, without throwing. The clockwise angle is first normalized, and the file extension then
 * picks the strategy. JPEG first tries a lossless rewrite of the EXIF orientation tag (current
 * orientation composed with the rotation via matrices) and only re-encodes after the user agrees.
 * PNG, BMP and TIFF are re-encoded directly. WebP, AVIF, HEIC, HEIF and JXL are re-encoded after a
 * prompt, and animated files are refused. Re-encoding bakes in the existing orientation, rotates,
 * writes a sibling temp file and then moves it over the original.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using ImageMagick;

namespace ElroTro.Services;

/// <summary>Speichert den aktuellen Drehzustand in die Datei.</summary>
public static class RotationSaver
{
    /// <returns>Erfolg + Meldung.</returns>
    public static async Task<(bool ok, string message)> SaveAsync(string path, int rotationCw, Window owner)
    {
        // Brings any integer angle into 0–359, including negative ones: -90 becomes ((-90 % 360) +
        // 360) % 360 = 270, and 450 becomes 90.
        rotationCw = ((rotationCw % 360) + 360) % 360;
        // A net rotation of zero, such as 360 or -720, leaves the file untouched and counts as not
        // saved.
        if (rotationCw == 0) return (false, Loc.T("Keine Drehung vorhanden."));

        string ext = FormatCatalog.NormalizeExt(Path.GetExtension(path));

        try
        {
            // JPEG zuerst verlustfrei über den EXIF-Orientierungswert drehen.
            if (ext is "jpg" or "jpeg" or "jpe" or "jfif")
            {
                // TryExifRotate returns false both when an exception occurs and when the in-place
                // writer cannot store the tag, so both cases lead to the re-encode prompt.
                if (TryExifRotate(path, rotationCw))
                    return (true, Loc.T("Drehung verlustfrei gespeichert (EXIF)"));

                // Any answer other than Yes returns before the file is touched.
                if (MessageBox.Show(owner,
                        Loc.T("Diese JPEG-Datei enthält kein EXIF-Orientierungsfeld, das verlustfrei geändert werden kann.\n\n")
                        + Loc.T("Neu komprimieren und drehen? (leichter Qualitätsverlust)"),
                        Loc.T("Drehung speichern"), MessageBoxButton.YesNo, MessageBoxImage.Question)
                    != MessageBoxResult.Yes)
                    return (false, Loc.T("Nicht gespeichert"));

                // Re-encoding runs on the thread pool so the dialog owner stays responsive.
                // Exceptions resurface at the await and end up in the catch below.
                await Task.Run(() => MagickRotate(path, rotationCw));
                return (true, Loc.T("Gedreht und gespeichert"));
            }

            if (ext is "png" or "bmp" or "tif" or "tiff")
            {
                // Animiertes PNG niemals neu kodieren.
                if (ext == "png" && ApngDecoder.HasAnimationControl(path))
                    return (false, Loc.T("Animierte PNGs können nicht gedreht gespeichert werden."));
                // These formats are re-encoded without asking, unlike the JPEG and modern-format
                // branches.
                await Task.Run(() => MagickRotate(path, rotationCw));
                return (true, Loc.T("Gedreht und gespeichert"));
            }

            if (ext is "webp" or "avif" or "heic" or "heif" or "jxl")
            {
                if (ext == "webp" && ImageLoader.IsAnimatedWebp(path))
                    return (false, Loc.T("Animierte WebP-Dateien können nicht gedreht gespeichert werden."));
                // A non-null delay list from HeifSequence is taken as proof of an image sequence,
                // which would lose its frames on re-encoding.
                if ((ext == "heic" || ext == "heif") && HeifSequence.TryReadDelays(path) != null)
                    return (false, Loc.T("Animierte HEIC/HEIF-Dateien können nicht gedreht gespeichert werden."));

                if (MessageBox.Show(owner,
                        Loc.F("Das Format {0} muss zum Drehen neu kodiert werden (ggf. leichter Qualitätsverlust). Fortfahren?", ext.ToUpperInvariant()),
                        Loc.T("Drehung speichern"), MessageBoxButton.YesNo, MessageBoxImage.Question)
                    != MessageBoxResult.Yes)
                    return (false, Loc.T("Nicht gespeichert"));

                await Task.Run(() => MagickRotate(path, rotationCw));
                return (true, Loc.T("Gedreht und gespeichert"));
            }

            // Any other extension gets no file write.
            return (false, Loc.T("Für dieses Format wird die Drehung nur in der Ansicht angewendet."));
        }
        catch (System.Exception ex)
        {
            // Any failure becomes a false result carrying the exception text, so callers never see
            // a throw.
            return (false, Loc.T("Speichern fehlgeschlagen: ") + ex.Message);
        }
    }

    /// <summary>
    /// Schreibt die neue EXIF-Ausrichtung nur in die APP1-Metadaten, die Bilddaten bleiben unverändert.
    /// </summary>
    private static bool TryExifRotate(string path, int rotationCw)
    {
        try
        {
            // Read/write access is needed because the in-place metadata writer changes the open
            // stream directly.
            using var fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            var frame = BitmapDecoder.Create(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];

            int current = ImageLoader.ReadOrientation(frame);
            // Combines the stored orientation with the new rotation. Without this, an image
            // already tagged as rotated would lose its existing turn.
            int target = Compose(current, rotationCw);

            var writer = frame.CreateInPlaceBitmapMetadataWriter();
            // Tag 274 is the EXIF Orientation field. An in-place write only succeeds if the file
            // already has room for it, which is what TrySave reports.
            writer.SetQuery("/app1/ifd/{ushort=274}", (ushort)target);
            return writer.TrySave();
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Orientierungsmatrix eines EXIF-Wertes als Spiegelung/Drehung beschrieben.</summary>
    private static System.Windows.Media.Matrix OrientationMatrix(int o)
    {
        // Orientation 1 and any value outside 2–8 stay the identity.
        var m = System.Windows.Media.Matrix.Identity;
        switch (o)
        {
            case 2: m.Scale(-1, 1); break;                 // horizontal gespiegelt
            case 3: m.Rotate(180); break;
            case 4: m.Scale(1, -1); break;                 // vertikal gespiegelt
            case 5: m.Scale(-1, 1); m.Rotate(270); break;
            case 6: m.Rotate(90); break;
            case 7: m.Scale(-1, 1); m.Rotate(90); break;
            case 8: m.Rotate(270); break;
        }
        return m;
    }

    /// <summary>
    /// Findet den EXIF-Wert, dessen Matrix der aktuellen Orientierung nach einer zusätzlichen
    /// Drehung um rotationCw Grad im Uhrzeigersinn entspricht.
    /// </summary>
    private static int Compose(int currentOrientation, int rotationCw)
    {
        var composed = OrientationMatrix(currentOrientation);
        // The extra rotation is applied after the existing orientation. Example: current 6 (Rotate
        // 90) plus rotationCw 90 gives a 180° matrix, which matches case 3.
        composed.Rotate(rotationCw);

        // Only the 2×2 linear part is compared, since no translation is ever applied. The
        // tolerance absorbs trigonometric rounding such as cos(90°) ≈ 6e-17.
        for (int c = 1; c <= 8; c++)
        {
            var m = OrientationMatrix(c);
            if (System.Math.Abs(m.M11 - composed.M11) < 1e-6 && System.Math.Abs(m.M12 - composed.M12) < 1e-6
                && System.Math.Abs(m.M21 - composed.M21) < 1e-6 && System.Math.Abs(m.M22 - composed.M22) < 1e-6)
                return c;
        }
        // Reached only when no orientation matches, for example when rotationCw is not a multiple
        // of 90.
        return 1;
    }

    private static void MagickRotate(string path, int rotationCw)
    {
        // Keeps the original extension at the end so the output format matches, e.g. "a.png"
        // becomes "a.png.lv_tmp.png".
        string tmp = path + ".lv_tmp" + Path.GetExtension(path);
        try
        {
            using (var image = new MagickImage(path))
            {
                // zuerst die EXIF-Ausrichtung in echte Pixel überführen, sonst geht die aktuelle Drehung am Ausgangszustand vorbei
                image.AutoOrient();
                image.Rotate(rotationCw);
                image.Write(tmp);
            }
            // The original is replaced only after the complete image has been written. An earlier
            // failure leaves it as it was.
            File.Move(tmp, path, overwrite: true);
        }
        finally
        {
            // Removes a leftover temp file when writing or moving failed.
            if (File.Exists(tmp))
            {
                try { File.Delete(tmp); } catch { /* ignore */ }
            }
        }
    }
}
