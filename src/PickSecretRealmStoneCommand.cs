/*
 * Records the chosen secret-realm stone currency on the battle-stats model and announces it with a
 * SecretRealmStoneSelectedEvent.
 */
using QFramework;

public class PickSecretRealmStoneCommand : AbstractCommand
{
    public SharedCurrencyType SecretRealmStoneType;

    public PickSecretRealmStoneCommand(SharedCurrencyType secretRealmStoneType)
    {
        SecretRealmStoneType = secretRealmStoneType;
    }

    protected override void OnExecute()
    {
        BattleStatsModel battleStatsModel = this.GetModel<BattleStatsModel>();
        battleStatsModel.SecretRealmModeInfo.SecretRealmStoneType = SecretRealmStoneType;
        this.SendEvent<SecretRealmStoneSelectedEvent>(new SecretRealmStoneSelectedEvent(SecretRealmStoneType));
    }
}
