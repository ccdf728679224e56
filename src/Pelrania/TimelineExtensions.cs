/*
 * Classifies TimelineEventType values with extension methods: which side's character an event
 * shows, and whether the event holds other events. Each method is a switch that returns true for
 * its listed members and false for everything else. A newly added enum member therefore counts as
 * neither ally, enemy nor grouping until it is added to a list.
 */
namespace Pelrania
{
    /// <summary>
    /// Timeline 系列挙型の各拡張メソッド
    /// </summary>
    public static class TimelineExtensions
    {
        /// <summary>
        /// 味方キャラ情報を表情しているかを判定する
        /// </summary>
        public static bool IsActorAlly(this TimelineEventType type)
        {
            // Ally types plus FleeBattle, Steal and BattleStartStatus, which carry no Ally prefix but
            // still count as ally-side events.
            switch (type)
            {
                case TimelineEventType.AllyUseSkill:
                case TimelineEventType.AllyInvalidSkill:
                case TimelineEventType.AllyDamage:
                case TimelineEventType.AllyAttack:
                case TimelineEventType.AllyMiss:
                case TimelineEventType.AllyHeal:
                case TimelineEventType.AllyStatus:
                case TimelineEventType.AllyRecover:
                case TimelineEventType.AllyRevive:
                case TimelineEventType.AllyEnhance:
                case TimelineEventType.AllyHaste:
                case TimelineEventType.AllyDelay:
                case TimelineEventType.AllyCollect:
                case TimelineEventType.AllyCollectMiss:
                case TimelineEventType.AllyCollectNone:
                case TimelineEventType.AllyCollectExp:
                case TimelineEventType.AllyCollectAddExp:
                case TimelineEventType.AllyFlee:
                case TimelineEventType.AllyFleeMiss:
                case TimelineEventType.AllyCutOff:
                case TimelineEventType.AllyDefeat:
                case TimelineEventType.AllySkillActivate:
                case TimelineEventType.AllySkillNotActivate:
                case TimelineEventType.AllyLifeRecover:
                case TimelineEventType.AllyStatusRecover:
                case TimelineEventType.AllyCollectExperience:
                case TimelineEventType.AllyCollectExperienceAdditinal:
                case TimelineEventType.AllyCollectMissDropNone:
                case TimelineEventType.AllyItemActivate:
                case TimelineEventType.BattleStartStatus:
                case TimelineEventType.FleeBattle:
                case TimelineEventType.Steal:
                    return true;

                default:
                    break;
            }

            // Every unlisted type reaches this line, including non-battle types, so false here
            // does not mean the event belongs to the enemy side.
            return false;
        }

        /// <summary>
        /// 敵キャラ情報を表情しているかを判定する
        /// </summary>
        public static bool IsActorEnemy(this TimelineEventType type)
        {
            // The enemy list mirrors the Ally-prefixed types, but the ally list has extra members
            // with no enemy counterpart, such as skill activation and item activation. No member
            // appears in both lists, so at most one of the two methods returns true for a given
            // type.
            switch (type)
            {
                case TimelineEventType.EnemyUseSkill:
                case TimelineEventType.EnemyInvalidSkill:
                case TimelineEventType.EnemyDamage:
                case TimelineEventType.EnemyAttack:
                case TimelineEventType.EnemyMiss:
                case TimelineEventType.EnemyHeal:
                case TimelineEventType.EnemyStatus:
                case TimelineEventType.EnemyRecover:
                case TimelineEventType.EnemyRevive:
                case TimelineEventType.EnemyEnhance:
                case TimelineEventType.EnemyHaste:
                case TimelineEventType.EnemyDelay:
                case TimelineEventType.EnemyCollect:
                case TimelineEventType.EnemyCollectMiss:
                case TimelineEventType.EnemyCollectNone:
                case TimelineEventType.EnemyCollectExp:
                case TimelineEventType.EnemyCollectAddExp:
                case TimelineEventType.EnemyFlee:
                case TimelineEventType.EnemyFleeMiss:
                case TimelineEventType.EnemyCutOff:
                case TimelineEventType.EnemyDefeat:
                    return true;

                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// イベント自体が他のイベントを保有しているかどうかを判定する
        /// </summary>
        public static bool HasSubEvents(this TimelineEventType type)
        {
            // These types group other events, such as a dungeon trip or a shop visit. Every other
            // type, battle events included, returns false.
            switch (type)
            {
                case TimelineEventType.GoToDungeon:
                case TimelineEventType.GoToDungeonGroup:
                case TimelineEventType.UseShop:
                case TimelineEventType.InvitedToDungeonGroup:
                    return true;

                default:
                    break;
            }

            return false;
        }
    }
}
