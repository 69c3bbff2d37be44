/*
 * Opens a treasure chest on its first click, plays the Open trigger and sends drop commands whose
 * count and level grow with TreasureIndex. In secret-realm battles it also shows any talent reward
 * text in a modal window, then asks BattleManageSystem to conclude those rewards.
 */
using QFramework;
using UnityEngine;
using UnityEngine.Localization;

public class TreasureView : MonoBehaviour, IController
{
    private bool _IsOpen = false;
    public int TreasureIndex;
    public Transform DropTransform;

    public Animator TressureAnimator;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void OnMouseDown()
    {
        if (_IsOpen)
        {
            return;
        }

        var battleManageSystem = this.GetSystem<BattleManageSystem>();

        TressureAnimator.SetTrigger("Open");

        // The flag is checked at the top of this method, so later clicks return early and cannot
        // drop items a second time.
        _IsOpen = true;

        var battleStatsModel = this.GetModel<BattleStatsModel>();

        // Index 0 yields 3 drops at the generated boss level. Index 2 yields 5 drops at that level
        // plus 4.
        int dropCount = TreasureIndex + 3;

        int dropLevel = battleManageSystem.GenerateEnemyLevel(battleStatsModel.WaveDataConfig.WaveEnemyLevel, BattleUnitType.Boss) + TreasureIndex * 2;


        for (int i = 0; i < dropCount; i++)
        {
            this.SendCommand(new DropItemCommand(DropTransform.position, BattleUnitType.Boss, dropLevel));
        }

        // Only the chest with index 2 adds a gold chest drop.
        if (TreasureIndex == 2)
        {
            this.SendCommand(new GoldChestDropCommand(DropTransform.position, dropLevel));
        }

        if (battleStatsModel.ChallengeType == ChallengeType.SecretRealm)
        {
            var heroSaveData = this.SendQuery(new HeroSaveQuery());

            string abilityAddString = this.GetSystem<TalentTreeSystem>().GetSecretRealmTalentRewardsString(battleStatsModel.SecretRealmModeInfo.SecretRealmStoneType);

            // The modal appears only when there is reward text, and both callbacks passed to it
            // are ClosePanel.
            if (!abilityAddString.IsNullOrEmpty())
            {
                SystemManager.instance.ModalWindow.ShowWindow("", abilityAddString, null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", SystemManager.instance.ModalWindow.ClosePanel, SystemManager.instance.ModalWindow.ClosePanel);
            }
            this.GetSystem<BattleManageSystem>().ConcludeSecretRealmTalentRewards();
        }
    }
}
