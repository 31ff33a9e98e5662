/*
 * Stats upload: replay bytes, player results and a token, all required under validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Communication;

public class PostStatsRequest
{
    [Required]
    public byte[] Replay { get; set; }
    [Required]
    public PostStatsRequestPlayer[] Players { get; set; }
    [Required]
    public byte[] Token { get; set; }
}

public class PostStatsRequestPlayer
{
    /// <summary>
    /// A null Name fails validation but an empty one passes; Won must be true or false, and null
    /// fails.
    /// </summary>
    [Required(AllowEmptyStrings = true)] 
    public string Name { get; set; }
    [Required]
    public bool? Won { get; set; } 
}
