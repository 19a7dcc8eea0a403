/// <summary>
/// Lists icon dropdown kinds. None is first, so it is the zero default.
/// </summary>
public enum IconDropdownType { None, Faction, Color, Wielder, AiMode, Partnership, QuickPlayAiMode }
