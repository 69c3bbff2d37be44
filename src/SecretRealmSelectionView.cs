/*
 * Shows one secret-realm option, its challenge type and the negative effect attached to it, and
 * sends that choice as a command when the player picks it. SetSecretRealmSelectionTexts has to run
 * first, because OnSelectSecretRealm only sends the values stored there.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

public class SecretRealmSelectionView : MonoBehaviour,IController
{
    public TextMeshProUGUI SecretRealmChallengeTypeText;
    public TextMeshProUGUI NegativeEffectText;

    private SecretRealmChallengeType _SecretRealmChallengeType;
    private SecretRealmNegative _SecretRealmNegativeEffect;

    public void SetSecretRealmSelectionTexts(
               SecretRealmChallengeType secretRealmChallengeType,
        SecretRealmNegative secretRealmNegativeEffect)
    {
         _SecretRealmChallengeType = secretRealmChallengeType;
        _SecretRealmNegativeEffect = secretRealmNegativeEffect;

        // The localization key is "SecretRealm_" plus the enum member name, looked up in
        // GameInfoTable.
        SecretRealmChallengeTypeText.text = new LocalizedString("GameInfoTable", "SecretRealm_" + secretRealmChallengeType.ToString()).GetLocalizedString();

      

        // The negative effect's id indexes SkillDB.Skills, and that skill's SkillName then serves
        // as the localization key.
        var skillConfigSO = this.GetModel<GameDBModel>().SkillDB.Skills[secretRealmNegativeEffect.SecretRealmNagetiveEffectId];

        NegativeEffectText.text = new LocalizedString("GameInfoTable", skillConfigSO.SkillName).GetLocalizedString();
    }

    public void OnSelectSecretRealm()
    {
        // A selection is ignored outside the PrepareBattle state.
        if (GameCore.GameState.Value != GameStates.PrepareBattle)
        {
            return;
        }

        this.SendCommand(new SelectSecretRealmChallengeCommand(_SecretRealmChallengeType, _SecretRealmNegativeEffect));
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
