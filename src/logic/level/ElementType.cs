namespace logic.level
{
    /// <summary>
    /// The kind of a placed level element; each Element subclass sets its own.
    /// </summary>
    public enum ElementType
    {
        hole,
        obstacle,
        item,
        monster,
        equipment,
    }
}
