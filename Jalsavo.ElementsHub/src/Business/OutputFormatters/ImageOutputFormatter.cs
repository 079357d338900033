/*
 * Writes byte-array action results directly to the response body when the negotiated content type
 * is PNG, JPEG or BMP. The bytes are written unchanged and are not checked against the chosen
 * media type.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Net.Http.Headers;

namespace Jalsavo.ElementsHub.Business.OutputFormatters;

/// <summary>
/// Output formatter for image data given as a byte array
/// </summary>
public class ImageOutputFormatter : OutputFormatter
{
    /// <summary>
    /// Constructor
    /// </summary>
    public ImageOutputFormatter()
    {
        // These media types decide when content negotiation can select this formatter.
        // CanWriteType further limits it to byte[] results.
        this.SupportedMediaTypes.Add(MediaTypeHeaderValue.Parse("image/png"));
        this.SupportedMediaTypes.Add(MediaTypeHeaderValue.Parse("image/jpeg"));
        this.SupportedMediaTypes.Add(MediaTypeHeaderValue.Parse("image/bmp"));
    }

    /// <inheritdoc />
    protected override bool CanWriteType(Type? type) => typeof(byte[]).IsAssignableFrom(type);

    /// <inheritdoc />
    public override async Task WriteResponseBodyAsync(OutputFormatterWriteContext context)
    {
        HttpResponse response = context.HttpContext.Response;
        // Any other object leaves the body empty.
        if (context.Object is byte[] data)
        {
            await response.Body.WriteAsync(data, 0, data.Length);
        }
    }
}
