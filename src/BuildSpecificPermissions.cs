/*
 * Sets the build stage through three flags and turns them into a stage name or a one-character
 * mark, which AppSpecific passes on. Each property reads an unset flag as false. Both methods name
 * a stage only when exactly one flag is true.
 */
namespace MidaVia
{
    public static class BuildSpecificPermissions
    {
        #region Fields

        /// <summary>
        /// Only the alpha flag is set, so CodeCycle gives "Alpha" and CodeDot gives "a".
        /// </summary>
        private static readonly bool? _alphaCode = true;

        private static readonly bool? _betaCode = false;

        private static readonly bool? _productionCode = false;

        #endregion
        
        #region Properties

        public static string ClassName
        {
            get { return "BuildSpecificPermissions"; }
        }

        public static string FullClassName
        {
            get { return "MidaVia.BuildSpecificPermissions"; }
        }

        public static bool AlphaCode
        {
            get
            {
                if ( !_alphaCode.HasValue )
                {
                    return false;
                }

                return _alphaCode.Value;
            }
        }

        public static bool BetaCode
        {
            get
            {
                if ( !_betaCode.HasValue )
                {
                    return false;
                }

                return _betaCode.Value;
            }
        }

        public static bool ProductionCode
        {
            get
            {
                if ( !_productionCode.HasValue )
                {
                    return false;
                }

                return _productionCode.Value;
            }
        }

        #endregion

        #region Methods

        public static string CodeCycle()
        {
            if ( AlphaCode && !BetaCode && !ProductionCode )
            {
                return "Alpha";
            }

            if ( !AlphaCode && BetaCode && !ProductionCode )
            {
                return "Beta";
            }

            if ( !AlphaCode && !BetaCode && ProductionCode )
            {
                return "Production";
            }

            // Reached when no flag is true or when more than one is true, for example alpha and
            // beta both set.
            return "??? Release";
        }

        public static string CodeDot()
        {
            if ( AlphaCode && !BetaCode && !ProductionCode )
            {
                return "a";
            }

            if ( !AlphaCode && BetaCode && !ProductionCode )
            {
                return "b";
            }

            if ( !AlphaCode && !BetaCode && ProductionCode )
            {
                // Production builds are marked with a dot instead of a letter.
                return ".";
            }

            // Falls back to a question mark for the same mixed or empty flag combinations that
            // give "??? Release".
            return "?";
        }

        #endregion
    }
}
