/*
 * Lets a caller attach a progress listener by setting one read-write property.
 */
using GarnoTec.ClientCore.Models;

namespace GarnoTec.ClientCore.Interfaces;

public interface IProgressReporter
{
    ProgressListenerModel ProgressListener { get; set; }
}
