using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;

/// <summary> Pets: hatching, experience, their stats and where deployed pets stand. </summary>
public class PetSystem : AbstractSystem
{
    private readonly Dictionary<Pet, UnitStats> _PetStats = new Dictionary<Pet, UnitStats>();

    protected override void OnInit()
    {
    }

    private HeroSaveData Hero => this.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[this.GetModel<PlayerModel>().SelectSaveIdx];

    /// <summary> A random pet item id from ItemDB. </summary>
    public int GeneratePetId(Egg egg)
    {
        var petIds = this.GetModel<GameDBModel>().ItemDB.Items.OfType<PetConfigSO>().Select(c => c.ItemID).ToList();
        return petIds[Random.Range(0, petIds.Count)];
    }

    /// <summary> The pet inherits the egg's quality, properties, growth and merged passive buff. </summary>
    public void InitPet(Pet pet, Egg egg)
    {
        pet.Quality = egg.GetQuality();
        pet.PetProperties = egg.PetProperties ?? new PetProperty[0];
        pet.PetStatsGrowthLevels = egg.PetStatsGrowthLevels;
        if (egg.HasMergedPassiveBuff)
        {
            pet.PassiveBuffIds.Add(egg.MergedPassiveBuffID);
        }
        pet.Level = new Level(new PetExpFormula());
    }

    public void AddPetExp(Pet pet, int exp)
    {
        pet?.Level.AddExp(exp);
    }

    /// <summary> Battle position of a deployed pet or the hero (DeployPositions index). </summary>
    public int GetDeployPosition(DeployUnitType deployUnitType)
    {
        return Hero.DeployPositions[(int)deployUnitType];
    }

    /// <summary> Builds the pet's stats from its unit config at its level. </summary>
    public void GeneratePetStats(Pet pet)
    {
        var battle = this.GetSystem<BattleManageSystem>();
        _PetStats[pet] = battle.GenerateUnitStats(battle.GetUnitConfig(pet.UnitId), pet.Level.CurLevel);
    }

    /// <summary> Pushes the stats of the deployed pets into PlayerModel.EquippedPetStats. </summary>
    public void UpdateEquippedPet()
    {
        var playerModel = this.GetModel<PlayerModel>();
        var slots = Hero.PetDeployInventory.Slots;
        for (int i = 0; i < slots.Length && i < playerModel.EquippedPetStats.Length; i++)
        {
            if (slots[i].Item is Pet pet)
            {
                if (!_PetStats.ContainsKey(pet)) GeneratePetStats(pet);
                playerModel.EquippedPetStats[i] = _PetStats[pet];
            }
            else
            {
                playerModel.EquippedPetStats[i] = null;
            }
        }
    }
}
