/*
 * Decides whether a patch's apply condition holds. A condition is a set of rule groups: the result
 * is True as soon as one non-empty group has all of its rules satisfied, False if groups were
 * checked but none passed, and Null if there was nothing to check. A singleton factory creates
 * rule objects from each RuleInfo by its kind, and each rule judges the version file path passed
 * in.
 */
namespace HttpUpdate.ManualUpdate.RuleManager
{
    using System.Linq;

    /// <summary>
    /// Factory class of creation rule objects.
    /// </summary>
    public class RuleFactory
    {
        /// <summary>
        /// Represents Download Condition state.
        /// </summary>
        public enum DownloadConditionState
        {
            /// <summary>
            /// This condition is null.
            /// </summary>
            Null = 0,

            /// <summary>
            /// This condition is false.
            /// </summary>
            False = 1,

            /// <summary>
            /// This condition is true.
            /// </summary>
            True = 2
        }

        private static RuleFactory instance;
        /// <summary>
        /// Kinds 11 and 111 map to Rule11, 13 and 113 to Rule13, and 14 and 114 to Rule14; any
        /// other kind produces no rule, which makes its group fail.
        /// </summary>
        private readonly System.Collections.ObjectModel.Collection<int> supportedRules = new System.Collections.ObjectModel.Collection<int>()
            {
                11, 
                111, 
                13, 
                113, 
                14, 
                114
            };

        /// <summary>
        /// Initializes a new instance of the RuleFactory 
        /// </summary>
        private RuleFactory()
        {
        }

        /// <summary>
        ///  Gets the current RuleFactory Instance
        /// </summary>
        /// <value>A RuleFactory instance.</value>
        public static RuleFactory Instance
        {
            get
            {
                // Created on first access and reused afterwards.
                return instance ?? (instance = new RuleFactory());
            }
        }

        /// <summary>
        /// Check the condition.
        /// </summary>
        /// <param name="condition">Condition is a collection of Rule groups object.</param>
        /// <param name="judgeVersion">Local Version.</param>
        /// <param name="patchCategory">Patch Category.</param>
        /// <returns>Check the condition.</returns>
        public DownloadConditionState CheckCondition(ApplyCondition condition, object judgeVersion, WelbeLio.APIs.PatchCategory patchCategory = WelbeLio.APIs.PatchCategory.System)
        {
            // Null means there is no condition; callers such as ShouldMoveFile treat this like
            // True.
            if (condition == null || condition.RuleGroups == null || condition.RuleGroups.Count <= 0)
            {
                return DownloadConditionState.Null;
            }

            var result = DownloadConditionState.Null;
            // Null and empty groups are skipped, so if every group is skipped the result stays
            // Null. For example, groups [A fails, B passes] return True at B, and [A fails]
            // returns False.
            var ruleGroups =
                    condition.RuleGroups.Where(ruleGroup => ruleGroup != null && ruleGroup.Rules != null && ruleGroup.Rules.Count != 0);
            foreach (var ruleGroup in ruleGroups)
            {
                if (this.IsSatisfiedAllRules(ruleGroup.Rules, judgeVersion, patchCategory))
                {
                    return DownloadConditionState.True;
                }

                result = DownloadConditionState.False;
            }

            return result;
        }

        private IRule CreateRule(RuleInfo ruleInfo)
        {
            IRule rule = null;
            if (supportedRules.Any(a => a == ruleInfo.Kind))
            {
                if ((11 == ruleInfo.Kind) 
                    || (111 == ruleInfo.Kind))
                {
                    rule = new Rule11();
                }

                if (13 == ruleInfo.Kind
                    || (113 == ruleInfo.Kind))
                {
                    rule = new Rule13();
                }

                if (14 == ruleInfo.Kind
                    || (114 == ruleInfo.Kind))
                {
                    rule = new Rule14();
                }
            }

            if (rule != null)
            {
                // The created rule carries its RuleInfo so that IsSatisfied can read the rule's
                // parameters.
                rule.Information = ruleInfo;
            }

            return rule;
        }

        /// <summary>
        /// Groups are ANDed: null rule entries are ignored, a kind with no rule class fails the
        /// group, and because Select is lazy, rules are created and checked one by one, stopping at
        /// the first failure. An empty list counts as satisfied.
        /// </summary>
        private bool IsSatisfiedAllRules(System.Collections.ObjectModel.Collection<RuleInfo> rules, object judgeVersions, WelbeLio.APIs.PatchCategory patchCategory = WelbeLio.APIs.PatchCategory.System)
        {
            if (rules == null || rules.Count == 0)
            {
                return true;
            }

            var ruleInfos = rules.Where(ruleInfo => !(ruleInfo == null));
            var ruleObjects = ruleInfos.Select(ruleInfo => this.CreateRule(ruleInfo));
            foreach (var rule in ruleObjects)
            {
                if (rule == null)
                {
                    return false;
                }

                var isSatisfied = rule.IsSatisfied(judgeVersions, patchCategory);
                if (isSatisfied == false)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
