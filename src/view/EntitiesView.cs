/*
 * Picks and binds a view for each body of the entity group by testing its runtime type: obstacles
 * get an ObstacleView, equipment a view by its kind, and items and monsters a SpriteEntityView
 * keyed by a sprite path. A body of none of these types gets a null view.
 */
using logic;
using phys;
using UnityEngine;

namespace view
{
    /// <summary>
    /// Draws the bodies of the entity group, with a view picked by the body's type. Each view
    /// gives its object back itself on release.
    /// </summary>
    public class EntitiesView : GroupView
    {
        public EntitiesView(ViewParent parent, object logic) : base(parent, logic, global::logic.GID.entity)
        {
        }

        /// <summary>
        /// The type tests run in this order, so a body matching more than one type takes the first
        /// one's view.
        /// </summary>
        protected override GroupItemView makeObject(Body body, bool forPreload)
        {
            Obstacle obstacle = body as Obstacle;
            if(obstacle != null)
            {
                ObstacleView obstacleView = new ObstacleView();
                obstacleView.reset(_parent, obstacle);
                return obstacleView;
            }

            Equipment equipment = body as Equipment;
            if(equipment != null)
            {
                EquipmentView equipmentView;
                // Equipment of none of the listed kinds falls back to NormalEquipmentView, which
                // is also the base of the sprite view below.
                if(equipment is Portal)
                {
                    equipmentView = new PortalGateView();
                }
                else if(equipment is HeartTree)
                {
                    equipmentView = new HeartTreeView();
                }
                else if(equipment is Chest)
                {
                    equipmentView = new VillageChestView();
                }
                else if(equipment is HelpSignpost)
                {
                    equipmentView = new HelpSignpostView();
                }
                else if(equipment is PanelReady)
                {
                    equipmentView = new PanelReadyView();
                }
                else
                {
                    equipmentView = new NormalEquipmentView();
                }
                equipmentView.reset(_parent, equipment, _platform);
                return equipmentView;
            }

            SpriteEntityView view = new SpriteEntityView();
            Item item = body as Item;
            if(item != null)
            {
                // For an item type named Gem the key is "stagedata/items/Gem"; when SpritesPool
                // has no sprite under it, the view uses "stagedata/items/Gem_0" instead.
                string spriteFile = "stagedata/items/" + item.getItemType().name;
                // Items drawn with frames have only numbered sprites, as ViewHelper.getEntityIcon
                // also assumes.
                view.reset(_parent, SpritesPool.loadSprite(spriteFile) == null ? spriteFile + "_0" : spriteFile);
                return view;
            }

            Monster monster = body as Monster;
            if(monster != null)
            {
                // A monster's key is its Name under stagedata/entities, with no numbered fallback
                // as items have.
                view.reset(_parent, "stagedata/entities/" + monster.Name);
                return view;
            }

            return null;
        }

        protected override void removeObject(BodyId id, GameObject obj)
        {
        }
    }
}
