/*
 * Runs paged tutorials in the shared modal window. InitTutorial either hands the tutorial to
 * GuidanceView, when that replaces the legacy flow and exists, or resets to the first page, shows
 * it and pauses the game. Each page is a localized key from _TutorialSteps, plus a sprite for some
 * types. The window's buttons call ChangeStep, which moves one page and rebuilds the window. The
 * last page's button calls CloseTutorial, which hides the window and resumes the game.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

public class TutorialView : MonoBehaviour, IController
{
    private TutorialType _TutorialType;
    
    // 每个TutorialType对应图片组
    public Sprite[] BattleTutorialImages;
    public Sprite[] SkillTutorialImages;
    public Sprite[] PetTutorialImages;
    
    /// <summary>
    /// Ordered GameInfoTable keys per type. _currentStep indexes both this list and, if present,
    /// the image group at the same position. The SkillStone, SupportGem and SoulSkill lists reuse
    /// slices of the SkillTutorial list.
    /// </summary>
    private readonly Dictionary<TutorialType, List<string>> _TutorialSteps = new Dictionary<TutorialType, List<string>>
    {
        { TutorialType.BattleTutorial, new List<string>() { "BaseClick_Tutorial", "Skills_Tutorial", "Potion_Tutorial"} },
        { TutorialType.SkillTutorial, new List<string> { "EquipStone_Tutorial", "EquipSkill_Tutorial", "SupportStone1_Tutorial", "SupportStone2_Tutorial", "SoulStone1_Tutorial", "SoulStone2_Tutorial", "SoulStone3_Tutorial"} },
        { TutorialType.PetTutorial, new List<string> {"EquipPet_Tutorial", "BattlePosition_Tutorial"} },
        { TutorialType.StoryTutorial, new List<string> {"Story_Tutorial"} },
        { TutorialType.AdventureTutorial, new List<string> {"Adventure_Tutorial"} },
        { TutorialType.SecretRealmTutorial, new List<string> {"SecretRealm_Tutorial"} },
        { TutorialType.MassacreTutorial, new List<string> {"Massacre_Tutorial"} },
        { TutorialType.BossFightTutorial, new List<string> {"BossChanllenge_Tutorial"} },
        { TutorialType.AbyssTutorial, new List<string> {"Abyss_Tutorial"} },
        { TutorialType.SkillStoneTutorial, new List<string> { "EquipStone_Tutorial", "EquipSkill_Tutorial" } },
        { TutorialType.SupportGemTutorial, new List<string> { "SupportStone1_Tutorial", "SupportStone2_Tutorial" } },
        { TutorialType.SoulSkillTutorial, new List<string> { "SoulStone1_Tutorial", "SoulStone2_Tutorial", "SoulStone3_Tutorial" } },
        { TutorialType.PetFusionTutorial, new List<string> { "PetFusion_Tutorial" } },
        { TutorialType.DemonAbyssTutorial, new List<string> { "DemonAbyss_Tutorial" } }
    };
    
    // 分页数据
    private bool _TutIsOn;
    /// <summary>
    /// Zero-based page within the current type's list.
    /// </summary>
    private int _currentStep;
    
    // 初始化教程
    public void InitTutorial(TutorialType tutorialType)
    {
        if (GuidanceView.ReplacesLegacy && GuidanceView.Instance != null)
        {
            // 交由引导界面显示对应的帮助
            GuidanceView.Instance.OpenHelp(GuidanceRules.FromLegacy(tutorialType));
            return;
        }

        // _TutIsOn is set only on this path, so CloseTutorial resumes the game only for a tutorial
        // this view started.
        _currentStep = 0;
        _TutorialType = tutorialType;
        ShowTutorial();
        SystemManager.instance.PauseGame();
        _TutIsOn = true;
    }
    
    // 显示当前教程页
    public void ShowTutorial()
    {
        // A type missing from the map, or a step past the end of its list, shows nothing.
        if (_TutorialSteps.TryGetValue(_TutorialType, out var steps) && _currentStep < steps.Count)
        {
            // 根据TutorialType选择图片组
            Sprite[] imageGroup = null;
            // Types with no case here keep a null group, so the window hides its image.
            switch(_TutorialType)
            {
                case TutorialType.BattleTutorial: imageGroup = BattleTutorialImages; break;
                case TutorialType.SkillTutorial: imageGroup = SkillTutorialImages; break;
                case TutorialType.PetTutorial: imageGroup = PetTutorialImages; break;
                case TutorialType.SkillStoneTutorial: imageGroup = new Sprite[2]; System.Array.Copy(SkillTutorialImages, 0, imageGroup, 0, 2); break;
                // Each slice matches where the same keys sit in SkillTutorial's list. For example,
                // SupportGem page 1, "SupportStone2_Tutorial", shows SkillTutorialImages[3].
                case TutorialType.SupportGemTutorial: imageGroup = new Sprite[2]; System.Array.Copy(SkillTutorialImages, 2, imageGroup, 0, 2); break;
                case TutorialType.SoulSkillTutorial: imageGroup = new Sprite[3]; System.Array.Copy(SkillTutorialImages, 4, imageGroup, 0, 3); break;
                // default: 其他类型无图
            }
                
            var content = new LocalizedString("GameInfoTable", steps[_currentStep]).GetLocalizedString();
            // Every page but the last offers Next, and the last page offers Complete.
            var confirmText = _currentStep < steps.Count - 1
                ? new LocalizedString("GameInfoTable", "Next").GetLocalizedString()
                : new LocalizedString("GameInfoTable", "Complete").GetLocalizedString();
            // Previous is offered only after the first page.
            var cancelText = _currentStep > 0
                ? new LocalizedString("GameInfoTable", "Previous").GetLocalizedString()
                : "";
            // Labels and actions go into the opposite slots from their names. The confirm slot
            // gets Previous with ChangeStep(-1), and the cancel slot gets Next or Complete with
            // ChangeStep(1) or CloseTutorial. On page 0 the confirm slot has "" and a null
            // callback, so it stays hidden. The alternative slot has no callback, so it is hidden
            // too.
            SystemManager.instance.ModalWindow.ShowWindow(
                new LocalizedString("GameInfoTable", "Tutorial").GetLocalizedString(),
                content,
                imageGroup != null ? imageGroup[_currentStep] : null,
                cancelText,
                confirmText,
                "",
                _currentStep > 0 ? () => ChangeStep(-1) : null,
                _currentStep < steps.Count - 1
                    ? () => ChangeStep(1)
                    : () => CloseTutorial()
            );
        }
    }

    // 关闭教程
    public void CloseTutorial()
    {
        // The _TutIsOn guard stops repeated calls, or calls with no tutorial running, from closing
        // the window or resuming the game twice.
        if (_TutIsOn)
        {
            _TutIsOn = false;
            SystemManager.instance.ModalWindow.ClosePanel();
            SystemManager.instance.ResumeGame();
        }
    }
    
    // 上一页/下一页
    private void ChangeStep(int direction)
    {
        // Nothing here checks bounds. The window offers -1 only after page 0 and +1 only before
        // the last page, which keeps the step in range.
        _currentStep += direction;
        ShowTutorial();
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
