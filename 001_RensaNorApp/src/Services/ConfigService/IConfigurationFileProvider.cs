/*
 * Supplies the raw configuration content as a readable stream.
 */
using System.IO;

namespace RensaNor.App.Services.ConfigService
{
    public interface IConfigurationFileProvider
    {
        Stream GetConfigurationStream();
    }
}
