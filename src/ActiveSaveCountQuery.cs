using QFramework;

// 获取活跃存档数量的查询:
public class ActiveSaveCountQuery : AbstractQuery<int>
{
    protected override int OnDo()
    {
        int activeCount = 0;
        var GameCoreModel = this.GetModel<GameCoreModel>();

        // Only non-null slots count, so empty slots between used ones are skipped.
        for (int i = 0; i < GameCoreModel.GameSaveData.HeroSaveDatas.Length; i++)
        {
            if (GameCoreModel.GameSaveData.HeroSaveDatas[i] != null)
                activeCount++;
        }

        return activeCount;
    }
}
