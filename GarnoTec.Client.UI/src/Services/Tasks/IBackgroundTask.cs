/*
 * Background job contract: one asynchronous Run that receives a cancellation token.
 */
namespace GarnoTec.Client.UI.Services.Tasks;

public interface IBackgroundTask
{
    Task Run(CancellationToken token);
}
