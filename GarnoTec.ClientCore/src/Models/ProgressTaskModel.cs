/*
 * A plain IProgressTask with settable progress, operation, name and done flag. The empty
 * constructor leaves each value at its default.
 */
using System;
using Communication;

namespace GarnoTec.ClientCore.Models;

public class ProgressTaskModel : IProgressTask
{
    public ProgressTaskModel()
    {
    }

    public ProgressTaskModel(float progress, string operation, string name, bool done)
    {
        Progress = progress;
        Operation = operation;
        Name = name;
        Done = done;
    }

    public float Progress { get; set; }
    public string Operation { get; set; }
    public string Name { get; set; }
    public bool Done { get; set; }
}
