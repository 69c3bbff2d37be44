/*
 * Loads nine database ScriptableObjects through Addressables by string key and keeps their handles
 * so that deinit can release them. The method returns a Task, but each load blocks in
 * WaitForCompletion, so LoadDBTask has already completed when OnInit returns and the databases are
 * ready at that point.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using QFramework;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class GameDBModel : AbstractModel
{
    public BuffDatabaseSO BuffDB;
    public SkillConfigDatabaseSO SkillDB;
    public ItemDatabaseSO ItemDB;
    public TalentNodeDatabaseSO TalentDB;
    public SupportGemDatabaseSO SupportGemDB;
    public UnitDatabaseSO UnitDB;
    public WaveDatabaseSO WaveDB;
    public PlayerSpecDatabaseSO playerSpecDB;
    public StatsModifierDatabaseSO StatsModifierDB;
    /// <summary>
    /// Gets one handle per database, in load order, so that OnDeinit can release each loaded asset.
    /// </summary>
    public List<AsyncOperationHandle> AddressablesHandleList = new List<AsyncOperationHandle>();

    public Task LoadDBTask { get; private set; }
    protected override void OnInit()
    {
        LoadDBTask = PreLoadDB();
    }
    /// <summary>
    /// All nine loads start before any wait, which lets them progress together. The handles are
    /// stored before waiting, so the release list covers every load that was started.
    /// </summary>
    private Task PreLoadDB()
    {
        var buffLoadHandle = Addressables.LoadAssetAsync<BuffDatabaseSO>("BuffDB");
        var skillDBLoadHandle = Addressables.LoadAssetAsync<SkillConfigDatabaseSO>("SkillDB");
        var itemDBLoadHandle = Addressables.LoadAssetAsync<ItemDatabaseSO>("ItemDB");
        var talentDBLoadHandle = Addressables.LoadAssetAsync<TalentNodeDatabaseSO>("TalentDB");
        var gemDBLoadHandle = Addressables.LoadAssetAsync<SupportGemDatabaseSO>("SupportGemDB");
        var unitDBLoadHandle = Addressables.LoadAssetAsync<UnitDatabaseSO>("UnitDB");
        var waveDBLoadHandle = Addressables.LoadAssetAsync<WaveDatabaseSO>("WaveDB");
        var playerSpecDBLoadHandle = Addressables.LoadAssetAsync<PlayerSpecDatabaseSO>("PlayerSpecDB");
        var statsmodifierBLoadHandle = Addressables.LoadAssetAsync<StatsModifierDatabaseSO>("StatsModifierDB");

        AddressablesHandleList.Add(buffLoadHandle);
        AddressablesHandleList.Add(skillDBLoadHandle);
        AddressablesHandleList.Add(itemDBLoadHandle);
        AddressablesHandleList.Add(talentDBLoadHandle);
        AddressablesHandleList.Add(gemDBLoadHandle);
        AddressablesHandleList.Add(unitDBLoadHandle);
        AddressablesHandleList.Add(waveDBLoadHandle);
        AddressablesHandleList.Add(playerSpecDBLoadHandle);
        AddressablesHandleList.Add(statsmodifierBLoadHandle);
        
        // WaitForCompletion blocks the calling thread until each asset is loaded, then returns it.
        this.BuffDB = buffLoadHandle.WaitForCompletion();
        this.SkillDB = skillDBLoadHandle.WaitForCompletion();
        this.ItemDB = itemDBLoadHandle.WaitForCompletion();
        this.TalentDB = talentDBLoadHandle.WaitForCompletion();
        this.SupportGemDB = gemDBLoadHandle.WaitForCompletion();
        this.UnitDB = unitDBLoadHandle.WaitForCompletion();
        this.WaveDB = waveDBLoadHandle.WaitForCompletion();
        this.playerSpecDB = playerSpecDBLoadHandle.WaitForCompletion();
        this.StatsModifierDB = statsmodifierBLoadHandle.WaitForCompletion();
        return Task.CompletedTask;
    }
    protected override void OnDeinit()
    {
        // Each handle is released once. The database fields are not cleared and still point to the
        // released assets.
        foreach (var handle in AddressablesHandleList)
        {
            Addressables.Release(handle);
        }
    }



}
