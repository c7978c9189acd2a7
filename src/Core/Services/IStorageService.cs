/*
 * Contract for keeping typed values under string keys.
 */
using System.Threading.Tasks;

namespace Gml.Launcher.Core.Services;

public interface IStorageService
{
    Task SetAsync<T>(string key, T? value);
    Task<T?> GetAsync<T>(string key);
}
