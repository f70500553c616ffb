/// <summary>The save file formats; only the current one, Version19, is loaded.</summary>
public enum SaveVersion {
    Version1, Version2, Version3, Version4, Version5, Version6, Version7, Version8, Version9, Version10,
    Version11, Version12, Version13, Version14, Version15, Version16, Version17, Version18, Version19
}
