/*
 * A BattleActor for the timeline. Its battle status and status display are created once in the
 * constructor and returned by the overridden getters.
 */
using System.Collections.Generic;

namespace Pelrania
{
    public class TimelineActor : BattleActor
    {
        public TimelineActor()
        {
            Init();
        }

        // 初期化
        private void Init()
        {
            InitStatus();
        }

        // 後片付け
        private void Term()
        {
        }

        public override CharacterBattleStatus GetBattleStatus()
        {
            return battleStatus_;
        }

        // キャラクターステータス表示系
        public override CharacterStatusDisplay GetStatusDisplay()
        {
            return statusDisplay_;
        }

        private CharacterBattleStatus battleStatus_;
        private CharacterStatusDisplay statusDisplay_;

        private void InitStatus()
        {
            // Starts with an empty per-element map, Essence.None, false and null. The display
            // object is bound to this actor.
            battleStatus_ = new CharacterBattleStatus(new Dictionary<SkillElement, int>(), Essence.None, false, null);
            statusDisplay_ = new TimelineStatusDisplay(this); // キャラクターステータス表示系
        }
    }
}
