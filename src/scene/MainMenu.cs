/*
 * Drives the main menu. It lists every text asset under level/stage/ in Resources as a button,
 * records the clicked one in the static LevelName and LevelFileName, and sets IsEnded when Start
 * is pressed with a level chosen. Each button shows the level's name, a score of 0, three reward
 * icons and the bpm read through LevelSerializer. A level that fails to parse gets a disabled
 * button.
 */
using UnityEngine;
using UnityEngine.UI;
using logic.level;

namespace scene {
    class MainMenu {

        /// <summary>
        /// Static, so the selection outlives a MainMenu instance; reset empties it.
        /// </summary>
        static string LevelFileName = string.Empty;
        static string LevelName = string.Empty;
        
        static string STAGEFOLDER = "level/stage/";

        public bool IsEnded
        {
            get { return _isEnded; }
        }

        public MainMenu()
        {
            GameObject mainMenu = GameObject.Find("Scenes/MainMenu");
            mainMenu.transform.localPosition = UI.sceneLocalPosition;

            GameObject startBtnObj = GameObject.Find("Scenes/MainMenu/StartBtn");
            Button startBtn = startBtnObj.GetComponent<Button>();
            // Old listeners are removed first so that building the menu again does not stack a
            // second handler.
            startBtn.onClick.RemoveAllListeners();
            startBtn.onClick.AddListener(onStartClick);

            reset();
        }

        public void update()
        {
        }

        public void releaseGameObjects()
        {
            GameObject mainMenu = GameObject.Find("Scenes/MainMenu");
            // Moves the menu away from the scene position the constructor gave it, then removes
            // the level buttons.
            mainMenu.transform.localPosition = new Vector3(15, -20, 1);
            clearLevels();
        }

        public void reset()
        {
            // Resets the start label and the selection, then rebuilds the list, so every reset
            // shows the current set of assets.
            clearLevels();
            Text text = GameObject.Find("/Scenes/MainMenu/StartBtn/Text").GetComponent<Text>();
            text.text = "START";

            LevelFileName = string.Empty;
            LevelName = string.Empty;

            loadStages();

        }

        private void onStartClick()
        {
            // Start does nothing until a level button has been clicked.
            if (LevelFileName == string.Empty || LevelName == string.Empty) {
                return;
            }

            _isEnded = true;
        }

        void clearLevels()
        {
            //already loaded stages list clear
            GameObject content = GameObject.Find("/Scenes/MainMenu/LevelList/Viewport/Content");
            foreach (Transform t in content.transform) {
                // Object.Destroy takes effect at the end of the frame, so the old buttons still
                // exist while loadStages adds new ones in the same call.
                Object.Destroy(t.gameObject);
            }
        }

        void loadStages()
        {
            GameObject content = GameObject.Find("/Scenes/MainMenu/LevelList/Viewport/Content");
            RectTransform contentRect = content.GetComponent<RectTransform>();
            var jsons = Resources.LoadAll(STAGEFOLDER);
            
            float w = contentRect.sizeDelta.x;
            float start = -0.8f;
            float margin = 0.3f;
            float btnHeight = 1.0f;
            // Content height covers every loaded asset: with 4 assets it is 4 × (1.0 + 0.3) + 0.3
            // = 5.5.
            contentRect.sizeDelta = new Vector2(w, jsons.Length * (btnHeight + margin) + margin);

			for (int i = 0; i < jsons.Length; ++i) {
                TextAsset tx = jsons[i] as TextAsset;
                if (tx == null) {
                    continue;
                }
                GameObject btnObj = GameObject.Instantiate(PrefabsHolder.GetPrefabs()["LevelBtn"]);
                RectTransform rectTransform = btnObj.GetComponent<RectTransform>();
                if (rectTransform == null) {
                    continue;
                }
                rectTransform.SetParent(content.transform);
                btnObj.name = "Btn" + i;
                // Button i sits at y = -0.8 - i × 1.3, so the third (i = 2) is at -3.4. Because i
                // also counts skipped non-text assets, a gap is left where one was.
                rectTransform.anchoredPosition3D = new Vector3(0, start - i * (btnHeight + margin), 0);

                if (!setButton(btnObj, tx)) {
                    // An unreadable level keeps its button, but the button cannot be clicked.
                    btnObj.GetComponent<Button>().interactable = false;
                }
            }
        }
        
        // レベル選択ボタンの表示とクリック時の処理を設定する。レベルを読めなければ false
        bool setButton(GameObject btnObj, TextAsset jsonAsset)
        {
            Button btn = btnObj.GetComponent<Button>();
            // The listener is added before parsing, so it exists even on buttons that are later
            // disabled.
            btn.onClick.AddListener(() => onLevelButtonClick(btnObj, jsonAsset.name));

            RectTransform rectTransform = btnObj.GetComponent<RectTransform>();
            rectTransform.Find("Title").gameObject.GetComponent<Text>().text = jsonAsset.name;

            Text highscore = rectTransform.Find("HighScore").gameObject.GetComponent<Text>();
            Image[] reward = new Image[3]; 
            for (int i = 0; i < 3; ++i) {
                reward[i] = rectTransform.Find("Reward" + i).gameObject.GetComponent<Image>(); 
            }

            int starNum = 0;
            int maxScore = 0;
            if (maxScore > 0) {
                highscore.text = maxScore.ToString();
            }
            else {
                highscore.text = "0";
            }
            for (int i = 0; i < 3; ++i) {
                // Icons with an index below starNum get the bright tint and the rest get the grey
                // one; starNum is 0 here, so all three are grey.
                reward[i].color = (starNum > i) ? new Color(1,1,1,0.7f) : new Color(0.5f,0.5f,0.5f,0.3f);
            }

            // level_xxx.json のjsonデータを取得
            var jsonData = LevelSerializer.loadJsonFile(jsonAsset);
            if (jsonData == null) {
                return false;
            }

            StageConfig levelConfig = new StageConfig();
            if (!LevelSerializer.readLevelConfig(jsonData, levelConfig, false)) {
                return false;
            }

            rectTransform.Find("Bpm").gameObject.GetComponent<Text>().text = ((int)logic.Common.speedScale * levelConfig.bpm).ToString()+"bpm";
            for (int i = 0; i < 3; ++i) {
                var sprite = view.SpritesPool.loadSprite("stagedata/items/" + levelConfig.goal.targetName);
                reward[i].GetComponent<Image>().sprite = sprite;
                // Sizes each icon in world units: a sprite 64 pixels wide at 100 pixels per unit
                // becomes 0.64 wide.
                reward[i].GetComponent<RectTransform>().sizeDelta = sprite.rect.size / sprite.pixelsPerUnit;
            }
            return true;
        }

        GameObject _selectedBtn;
        void onLevelButtonClick(GameObject btnObj, string jsonName)
        {
            LevelName = jsonName; 
            LevelFileName = STAGEFOLDER + LevelName;
            
            Text text = GameObject.Find("/Scenes/MainMenu/StartBtn/Text").GetComponent<Text>();
            text.text = "START\n" + LevelName;
            
            if (_selectedBtn != null) {
                // Clears the previous highlight by setting its alpha to 0 before the new button
                // gets alpha 0.3.
                _selectedBtn.transform.Find("Selected").gameObject.GetComponent<Image>().color = new Color(0.5f,0.5f,0,0);
            }
            _selectedBtn = btnObj;
            _selectedBtn.transform.Find("Selected").gameObject.GetComponent<Image>().color = new Color(0.5f,0.5f,0,0.3f);
        }

        // フィールド
        bool _isEnded;
    }
}
