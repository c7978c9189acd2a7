/*
 * Stores values as JSON properties of one object in storage.json, or in a given path. The whole
 * file is re-read on every get and rewritten on every set. A semaphore lets only one call of this
 * instance touch the file at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// Keeps each key as JSON in one file of the launcher's data folder; a null value removes the key.
/// </summary>
public class StorageService : IStorageService
{
    private readonly string _path;
    private readonly SemaphoreSlim _lock = new(1, 1);

    public StorageService(string? path = null)
    {
        _path = path ?? Path.Combine(LauncherPaths.DataDirectory, "storage.json");
    }

    public async Task SetAsync<T>(string key, T? value)
    {
        await _lock.WaitAsync();
        try
        {
            // Reading, changing and writing happen under the same lock, so two concurrent sets
            // cannot drop each other's key.
            var data = Read();
            if (value is null)
                data.Remove(key);
            else
                data[key] = JsonSerializer.SerializeToNode(value, value.GetType());
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            await File.WriteAllTextAsync(_path, data.ToJsonString());
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<T?> GetAsync<T>(string key)
    {
        await _lock.WaitAsync();
        try
        {
            var node = Read()[key];
            // A missing key gives default. A value that won't deserialize to T also gives default
            // through the catch.
            return node is null ? default : node.Deserialize<T>();
        }
        catch (Exception)
        {
            return default;
        }
        finally
        {
            _lock.Release();
        }
    }

    private JsonObject Read()
    {
        // A missing file, invalid JSON or a root that is not an object each read as empty, so the
        // next set rewrites the file with that key alone.
        if (!File.Exists(_path))
            return new JsonObject();
        try
        {
            return JsonNode.Parse(File.ReadAllText(_path)) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            return new JsonObject();
        }
    }
}
