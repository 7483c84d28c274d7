/*
 * Status-change request with a selected status id and a required note.
 */
using System.ComponentModel.DataAnnotations;

namespace Application.DTOs;

public class ChangeServiceStatusDto
{
    /// <summary>
    /// The default 0 falls outside this range and is rejected.
    /// </summary>
    [Range(1, int.MaxValue, ErrorMessage = "Please select a status.")]
    public int StatusId { get; set; }

    [Required(ErrorMessage = "Please enter a description for the status change.")]
    [MaxLength(2000)]
    public string Description { get; set; } = string.Empty;
}
