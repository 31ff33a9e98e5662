/*
 * A file path with the time of an operation on it.
 */
using System;

namespace GarnoTec.ClientCore.Models;

public class LastFileOperationModel
{
    public string Path { get; set; }

    public DateTime OperationDate { get; set; }
}
