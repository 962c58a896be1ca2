/*
 * Shows a heart tree through one GameObject and three heart animators that all instances share
 * through static fields. reset creates the prefab only once, binds the view to it and runs setup.
 * Setup subscribes to heart-tree changes to update the timer label and the heart animations. It
 * also registers the tree's rect as a touch area, and a tap tries to pick a heart. release only
 * deactivates the shared object, so the next reset uses it again.
 */
using System;
using logic;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;
using misc;

namespace view
{
    public class HeartTreeView : EquipmentView
    {
        public HeartTreeView()
        {
        }

        /// <summary>
        /// Number of heart slots on the tree; _heartTreeHearts is sized to this value and is filled
        /// in loadGameObject.
        /// </summary>
        private static readonly int heartTreeHeartCount = 3;
        /// <summary>
        /// Static, so one tree object serves every HeartTreeView instance.
        /// </summary>
        private static GameObject _heartTree = null;
        private static Animator[] _heartTreeHearts = new Animator[heartTreeHeartCount];

        public override void reset(ViewParent viewParent, Equipment body, Platform platform)
        {
            base.reset(viewParent, body, platform);
            // An empty sprite path, because the prefab supplies its own visuals.
            _spriteFile = String.Empty;
            loadGameObject();

            base.reset(_heartTree, viewParent);
            setup();
        }

        /// <summary>
        /// The shared object is deactivated rather than destroyed, so it can be reused.
        /// </summary>
        public override void release()
        {
            _obj.SetActive(false);
        }

        private void setup()
        {
            HeartTree heartTree = _body as HeartTree;

            if(heartTree == null)
            {
                return;
            }

            // The callback receives the number of hearts on the tree and the seconds left until
            // the next one regrows.
            heartTree.Data.pushFuncHeartTreeChanged(
                (treeHearts, secTimeNeedToRegen) =>
                {
                    // If the prefab lacks the Label or its Text, the update is skipped silently.
                    Transform treeHeartsLabel = _obj.transform.Find("Label");

                    if(treeHeartsLabel == null)
                    {
                        return;
                    }

                    Transform textTransform = treeHeartsLabel.Find("Text");
                    Text labelText = textTransform.GetComponent<Text>();

                    if(labelText == null)
                    {
                        return;
                    }

                    heartTree.setupText(treeHearts, secTimeNeedToRegen);
                    labelText.text = heartTree.TimeText;

                    // The first treeHearts slots are switched on. A slot still in the "Off" state
                    // means a heart has just regrown, so the tree also plays its click animation
                    // and the appear sounds.
                    for(int i = 0; i < treeHearts; ++i)
                    {
                        if(_heartTreeHearts[i].GetCurrentAnimatorStateInfo(0).IsName("Off"))
                        {
                            Animator anim = _obj.GetComponent<Animator>();
                            anim.SetTrigger("click");
                            SoundManager.Instance().play(SoundManager.Instance().soundHeartTreeClick);
                            SoundManager.Instance().play(SoundManager.Instance().soundHeartAppear);
                        }

                        _heartTreeHearts[i].SetTrigger("on");
                    }

                    // The remaining slots are switched off. For example, with treeHearts = 2,
                    // slots 0 and 1 get "on" and slot 2 gets "off".
                    for(int i = treeHearts; i < heartTreeHeartCount; ++i)
                    {
                        _heartTreeHearts[i].SetTrigger("off");
                    }
                });

            RectList rects = new RectList();
            rects.Add(_obj.GetComponent<RectTransform>());
            _platform.InputManager.addOtherInput(rects, heartTreeTouchBegin);
        }

        private void heartTreeTouchBegin()
        {
            HeartTree heartTree = _body as HeartTree;
            if(heartTree == null)
            {
                return;
            }

            Animator treeAnim = _obj.GetComponent<Animator>();
            treeAnim.SetTrigger("click");

            SoundManager.Instance().play(SoundManager.Instance().soundHeartTreeClick);

            // The click animation and sound always play. Only an index in 0..2 drops a heart, so a
            // negative result from pickHeartFromTree gives feedback and nothing else.
            int index = heartTree.Data.pickHeartFromTree();
            if(index >= 0 && index < heartTreeHeartCount)
            {
                _heartTreeHearts[index].SetTrigger("drop");

                SoundManager.Instance().play(SoundManager.Instance().soundObtainHeart);
            }
        }

        private void loadGameObject()
        {
            if(_heartTree != null)
            {
                return;
            }

            _heartTree = UnityEngine.Object.Instantiate(PrefabsHolder.GetPrefabs()["HeartTree"]);
            _heartTree.SetActive(false);
            _heartTree.transform.SetParent(GameObject.Find("/Entities").transform);

            // Child names Heart1 to Heart3 map to indices 0 to 2.
            _heartTreeHearts[0] = _heartTree.transform.Find("Heart1").GetComponent<Animator>();
            _heartTreeHearts[1] = _heartTree.transform.Find("Heart2").GetComponent<Animator>();
            _heartTreeHearts[2] = _heartTree.transform.Find("Heart3").GetComponent<Animator>();
        }
    }
}
