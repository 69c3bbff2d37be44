using QFramework;

/// <summary>
/// The player's pick for the next secret-realm round: its challenge and the drawback taken with it,
/// which stays for the rest of the run.
/// </summary>
public class SelectSecretRealmChallengeCommand : AbstractCommand
{
    public SecretRealmChallengeType ChallengeType;
    public SecretRealmNegative NegativeEffect;

    public SelectSecretRealmChallengeCommand(SecretRealmChallengeType challengeType, SecretRealmNegative negativeEffect)
    {
        ChallengeType = challengeType;
        NegativeEffect = negativeEffect;
    }

    protected override void OnExecute()
    {
        var battleStatsModel = this.GetModel<BattleStatsModel>();
        battleStatsModel.SecretRealmModeInfo.ChallengeType = ChallengeType;
        battleStatsModel.SecretRealmModeInfo.NegativeEffects.Add(NegativeEffect);
        this.SendEvent<SecretRealmSelectedEvent>();
    }
}
