namespace view
{
    /// <summary>
    /// An item or a monster, drawn by its sprite on an object of the pool that plain equipment
    /// uses.
    /// </summary>
    public class SpriteEntityView : NormalEquipmentView
    {
        public void reset(ViewParent viewParent, string spriteFile)
        {
            _spriteFile = spriteFile;
            loadGameObjects();

            base.reset(_gameObjectPool.getObject(), viewParent);
        }
    }
}
