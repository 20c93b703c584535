using System.Text;

namespace CyriMex.Runtime.Modules.TSO
{
    internal readonly partial struct TsoItemStatistics
    {
        /// <summary>
        /// Writes one line "label: value". With showLimits, a limit of 0 or more is added as " / limit"
        /// and a value over it is marked red; a negative limit is not shown.
        /// </summary>
        private static void AppendStat(StringBuilder builder, bool showLimits, string label, int value, int limit)
        {
            var text = value.ToString();
            if (showLimits && limit >= 0)
            {
                if (value > limit)
                    text = "<color=red>" + text + "</color>";
                text += " / " + limit;
            }
            builder.AppendLine(label + ": " + text);
        }
    }
}
