// Replacement for the QR code encoder the retail demo's QR scripts call (QRCodeEncodeController), which
// is not served here. Only the called members; the encoding itself is handed on to the QRCoder package.
using System;
using QRCoder;
using UnityEngine;

public static class QRCodeEncodeController
{
    public enum CodeMode
    {
        Alphanumerical
    }

    private const int Success = 0;
    private const int EmptyText = 1;
    private const int TextTooLong = 2;

    /// <summary>
    /// Draws the code of text into a new size x size texture, dark modules black and light ones white.
    /// QRCoder picks the densest mode the text allows, so lower-case text, which the alphanumeric mode
    /// cannot hold, still encodes. Returns 0 on success, else a code for GetEncodeErrorMessage.
    /// </summary>
    public static int Encode(string text, CodeMode mode, int size, out Texture2D texture)
    {
        texture = null;
        if (string.IsNullOrEmpty(text))
            return EmptyText;

        QRCodeData data;
        try
        {
            using (var generator = new QRCodeGenerator())
                data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M);
        }
        catch (QRCoder.Exceptions.DataTooLongException)
        {
            return TextTooLong;
        }

        // The matrix includes the quiet zone; texture rows start at the bottom, matrix rows at the top.
        var modules = data.ModuleMatrix;
        int count = modules.Count;
        var pixels = new Color32[size * size];
        for (int y = 0; y < size; y++)
        {
            var row = modules[(size - 1 - y) * count / size];
            for (int x = 0; x < size; x++)
            {
                byte shade = row[x * count / size] ? (byte)0 : (byte)255;
                pixels[y * size + x] = new Color32(shade, shade, shade, 255);
            }
        }
        texture = new Texture2D(size, size);
        texture.SetPixels32(pixels);
        texture.Apply();
        return Success;
    }

    public static string GetEncodeErrorMessage(int code)
    {
        switch (code)
        {
            case Success: return "No error.";
            case EmptyText: return "The text to encode is empty.";
            case TextTooLong: return "The text is too long for a QR code.";
            default: return $"Unknown error code {code}.";
        }
    }
}
