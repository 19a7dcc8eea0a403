/*
 * Lists stat kinds, numbered from zero in declaration order starting at Offense.
 */
namespace SongsOfConquest.Client.Adventure {
    public enum StatEntryType {
        Offense,
        Defense,
        Movement,
        View,
        SpellDamagePower
    }
}
