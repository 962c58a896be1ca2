using System;
using logic;
using UnityEngine;

namespace view
{
    /// <summary>
    /// View of one entity body. A subclass binds its GameObject with reset, after setting
    /// _spriteFile when the body is drawn by a sprite.
    /// </summary>
    public class EntityView : GroupItemView
    {
        /// <summary>
        /// SpritesPool key of the body's sprite; empty leaves the renderer as it is.
        /// </summary>
        protected string _spriteFile = String.Empty;
        protected ViewParent _viewParent;

        /// <summary>
        /// Binds the object, sets its sprite, shadow and animation, and shows it.
        /// </summary>
        protected void reset(GameObject obj, ViewParent viewParent)
        {
            base.reset(obj);
            _viewParent = viewParent;

            if (!String.IsNullOrEmpty(_spriteFile))
            {
                _obj.GetComponent<SpriteRenderer>().sprite = SpritesPool.loadSprite(_spriteFile);
            }

            setShadow();
            setAnimation();
            _obj.SetActive(true);
        }

        protected virtual void setShadow()
        {
        }

        protected virtual void setAnimation()
        {
        }
    }

    /// <summary>
    /// View of an Equipment body. reset only keeps the body and platform; each subclass then
    /// picks its object.
    /// </summary>
    public class EquipmentView : EntityView
    {
        protected Equipment _body;
        protected Platform _platform;

        public virtual void reset(ViewParent viewParent, Equipment body, Platform platform)
        {
            _body = body;
            _platform = platform;
        }
    }
}
