/*
 * Declares one cancellable asynchronous call that sends a request under a hosting configuration
 * and returns a response.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CytaTro.Server.DraroTec
{
    public interface IDraroTecClient
    {
        Task<DraroTecResponse> SendAsync(DraroTecRequest request, DraroTecHostingConfig svrHostingCfg, CancellationToken cancellationToken = default);
    }
}
