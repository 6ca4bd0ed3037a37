using System.Linq;

namespace Ralvitra.Services.Model
{
    /// <summary>
    /// Main behaviour of container element.
    /// </summary>
    public class ContainerBehaviourInfo
    {
        /// <summary>
        /// Defaults allow deal, draw and take with any count (stored as [-1]); the UpTo variants
        /// start out denied.
        /// </summary>
        public ContainerBehaviourInfo()
        {
            this.AllowDeal();
            this.AllowDraw();
            this.AllowTake();
        }

        /// <summary>
        /// The count of elements to deal as an array. Value "-1" is deprecated;
        /// </summary>
        public int[] Deal { get; set; }

        /// <summary>
        /// The count of elements to deal as an array. Value "-1" is deprecated;
        /// </summary>
        public int[] DealUpTo { get; set; }

        /// <summary>
        /// The count of elements to pick up as an array. Value "-1" is deprecated;
        /// </summary>
        public int[] Draw { get; set; }

        /// <summary>
        /// The count of elements to pick up as an array. Value "-1" is deprecated;
        /// </summary>
        public int[] DrawUpTo { get; set; }

        /// <summary>
        /// The count of elements to pick up from the accessible area
        /// </summary>
        public int[] Take { get; set; }
    }

    public static class ContainerBehaviourInfoExtenstion
    {
        /// <summary>
        /// For OUT messages
        /// </summary>
        static readonly int[] Deny = new int[1];

        private static bool IsDenied(int[] digits)
        {
            // Only exactly [0] counts as denied; null, empty, [-1] and any list of counts all
            // count as allowed.
            return digits != null && digits.Length == 1 && digits[0] == 0;
        }

        private static int[] Allow(int[] digits)
        {
            // No counts, or a single negative count, becomes [-1], meaning any count is allowed.
            if (digits == null || digits.Length == 0 || (digits.Length == 1 && digits[0] < 0))
                return new[] { -1 };

            // Example: [3, 1, 3, 0, -2] becomes [1, 3]. Input such as [0, 0] collapses to an empty
            // array, which still counts as allowed.
            var allowedDigits = digits
                .Distinct()
                .Where(a => a > 0)
                .OrderBy(a => a)
                .ToArray();

            return allowedDigits;
        }

        public static bool IsDealAllowed(this ContainerBehaviourInfo info)
        {
            return info != null && !IsDenied(info.Deal);
        }

        public static bool IsDealUpToAllowed(this ContainerBehaviourInfo info)
        {
            return info != null && (!IsDenied(info.DealUpTo));
        }

        public static void AllowDeal(this ContainerBehaviourInfo info, params int[] digits)
        {
            if (info == null) return;
            // Deal and DealUpTo exclude each other: allowing one denies the other.
            info.Deal = Allow(digits);
            info.DealUpTo = Deny;
        }

        public static void AllowDealUpTo(this ContainerBehaviourInfo info, params int[] digits)
        {
            if (info == null) return;
            // The reverse of AllowDeal: Deal is denied and only DealUpTo keeps counts.
            info.Deal = Deny;
            info.DealUpTo = Allow(digits);
        }

        public static bool IsDrawAllowed(this ContainerBehaviourInfo info)
        {
            return info != null && (!IsDenied(info.Draw));
        }

        public static bool IsDrawUpToAllowed(this ContainerBehaviourInfo info)
        {
            return info != null && (!IsDenied(info.DrawUpTo));
        }

        public static void AllowDraw(this ContainerBehaviourInfo info, params int[] digits)
        {
            if (info == null) return;
            // Draw and DrawUpTo exclude each other in the same way as Deal and DealUpTo.
            info.Draw = Allow(digits);
            info.DrawUpTo = Deny;
        }

        public static void AllowDrawUpTo(this ContainerBehaviourInfo info, params int[] digits)
        {
            if (info == null) return;
            info.Draw = Deny;
            info.DrawUpTo = Allow(digits);
        }

        public static bool IsTakeAllowed(this ContainerBehaviourInfo info)
        {
            return info != null && !IsDenied(info.Take);
        }

        public static void AllowTake(this ContainerBehaviourInfo info, params int[] digits)
        {
            if (info == null) return;
            info.Take = Allow(digits);
        }

        public static void DenyTake(this ContainerBehaviourInfo info, params int[] digits)
        {
            if (info == null) return;
            // The digits argument is ignored; Take always becomes denied.
            info.Take = Deny;
        }
    }
}
