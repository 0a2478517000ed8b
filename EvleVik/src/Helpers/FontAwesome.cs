namespace EvleVik.Helpers
{
    /// <summary>
    /// Font Awesome 5 glyphs, used with the FontAwesomeRegular font (FABluetoothB needs
    /// FontAwesomeBrands). Names follow Font Awesome 4 where the app used them (FAFloppyO is
    /// "save", FARefresh is "sync").
    /// </summary>
    public static class FontAwesome
    {
        /// <summary>
        /// All glyphs lie in the private-use range U+E000 to U+F8FF, so they show only in a Font
        /// Awesome font. The text screen's Clean strips that range.
        /// </summary>
        public const string FAArrowLeft = "\uf060";
        public const string FAArrowsH = "\uf337";
        public const string FAAt = "\uf1fa";
        public const string FABackspace = "\uf55a";
        public const string FABars = "\uf0c9";
        public const string FABluetoothB = "\uf294";
        public const string FABorderAll = "\uf84c";
        public const string FABullseye = "\uf140";
        public const string FABus = "\uf207";
        public const string FACalculator = "\uf1ec";
        public const string FACar = "\uf1b9";
        public const string FACheckCircle = "\uf058";
        public const string FACheckSquare = "\uf14a";
        public const string FACog = "\uf013";
        public const string FAComment = "\uf075";
        public const string FACompass = "\uf14e";
        public const string FACreditCard = "\uf09d";
        public const string FADirections = "\uf5eb";
        public const string FADotCircleO = "\uf192";
        public const string FAEar = "\uf5f0";
        public const string FAEllipsisV = "\uf142";
        public const string FAFerry = "\uf21a";
        public const string FAFileCertificate = "\uf5f3";
        public const string FAFloppyO = "\uf0c7";
        public const string FAGlobe = "\uf0ac";
        public const string FAGraduationCap = "\uf19d";
        public const string FAHSquare = "\uf0fd";
        public const string FAHandHoldingUsd = "\uf4c0";
        public const string FAHiking = "\uf6ec";
        public const string FAHome = "\uf015";
        public const string FAInfoCircle = "\uf05a";
        public const string FALocation = "\uf601";
        /// <summary>
        /// This is the same code point as FALocation.
        /// </summary>
        public const string FALocationCrosshairs = "\uf601";
        public const string FAMap = "\uf279";
        public const string FAMapMarker = "\uf041";
        public const string FAMapMarkerAlt = "\uf3c5";
        public const string FAMapPin = "\uf276";
        public const string FAMobileAlt = "\uf3cd";
        public const string FAPencil = "\uf040";
        public const string FAPhone = "\uf095";
        public const string FAPlay = "\uf04b";
        public const string FAPlusCircle = "\uf055";
        public const string FARefresh = "\uf021";
        public const string FAShareAlt = "\uf1e0";
        public const string FASquare = "\uf0c8";
        public const string FAStar = "\uf005";
        public const string FATools = "\uf7d9";
        public const string FATrafficLight = "\uf637";
        public const string FATrain = "\uf238";
        public const string FATrainSubway = "\uf239";
        /// <summary>
        /// Font Awesome 5 has no track glyph; "route" stands for rail lines.
        /// </summary>
        public const string FATrainTrack = "\uf4d7";
        public const string FATrainTram = "\uf7da";
        public const string FATrashAlt = "\uf2ed";
        public const string FAUnlock = "\uf09c";
        public const string FAUserEdit = "\uf4ff";
        public const string FAUserTie = "\uf508";
        public const string FAUtensils = "\uf2e7";
    }
}
