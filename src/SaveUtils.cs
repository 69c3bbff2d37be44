using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QFramework;
using UnityEngine;

/// <summary>
/// Reads and writes the whole GameSaveData as JSON under Application.persistentDataPath. [Serializable] types
/// are stored field by field (public and private, [NonSerialized] skipped), and items keep their concrete type.
/// </summary>
public class SaveUtils : IUtility
{
    public const string SaveFileName = "GameSave.json";

    public static string SavePath => Path.Combine(Application.persistentDataPath, SaveFileName);

    static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.Auto,
        ContractResolver = new SaveContractResolver(),
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
    };

    /// <summary> The stored save, or a new GameSaveData when there is none. </summary>
    public GameSaveData LoadGame()
    {
        if (!File.Exists(SavePath))
        {
            return new GameSaveData();
        }
        return JsonConvert.DeserializeObject<GameSaveData>(File.ReadAllText(SavePath), Settings) ?? new GameSaveData();
    }

    public void SaveGame(GameSaveData data)
    {
        data.LastSaveTime = DateTime.Now;
        Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
        File.WriteAllText(SavePath, JsonConvert.SerializeObject(data, Formatting.Indented, Settings));
    }

    /// <summary> Serializable-field contracts; types without a parameterless constructor are made uninitialised, as a binary save would. </summary>
    class SaveContractResolver : DefaultContractResolver
    {
        public SaveContractResolver()
        {
            IgnoreSerializableAttribute = false;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            if (!objectType.IsValueType && !objectType.IsAbstract
                && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                contract.OverrideCreator = null;
                contract.CreatorParameters.Clear();
            }
            return contract;
        }
    }
}
