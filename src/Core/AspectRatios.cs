namespace Core {
    /// <summary>The screen shapes the HUD lays itself out for; the R names are aliases.</summary>
    public enum AspectRatios {
        Aspect5By4,
        Aspect4By3,
        Aspect3By2,
        Aspect16By10,
        Aspect16By9,

        R5_4 = Aspect5By4,
        R4_3 = Aspect4By3,
        R3_2 = Aspect3By2,
        R16_10 = Aspect16By10,
        R16_9 = Aspect16By9,
    }
}
