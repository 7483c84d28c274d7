/*
 * A generated Excel file's raw bytes paired with its file name.
 */
namespace Application.DTOs;

public class ExcelFileDto
{
    public byte[] Content { get; set; } = Array.Empty<byte>();
    public string FileName { get; set; } = string.Empty;
}
