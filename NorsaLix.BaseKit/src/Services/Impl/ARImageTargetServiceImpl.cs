/*
 * Downloads an AR image-target database as an .xml and a .dat file, both saved under names built
 * from the container id, and returns the local path the client reports for the .xml file.
 */
using System;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Services.Impl.Responses;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class ARImageTargetServiceImpl : IARImageTargetService
    {
        public async Task<string> DownloadDatabaseAsync(string arContainerId, string dataUrlXml, string dataUrlDat)
        {
            var norsalixClient = Resolver.Resolve<ITMatixClient>();

            var localFilenameXml = arContainerId + ".xml";
            var localFilenameDat = arContainerId + ".dat";
            var response = await norsalixClient.DownloadFileAsync(dataUrlXml, localFilenameXml);
            await norsalixClient.DownloadFileAsync(dataUrlDat, localFilenameDat);

            return response.Filapath;
        }
    }
}
