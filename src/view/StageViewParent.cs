using logic;
using UnityEngine;

namespace view
{
    /// <summary>
    /// A stage: background, lanes, walls, entities, effects, the hero and its rival, the music,
    /// the buttons, the ready, shop and complete screens, and the popups a run raises. The
    /// stage loader fills the lane, wall, background and music views after initialize.
    /// </summary>
    public class StageViewParent : ViewParent
    {
        private EffectsView _effectsView;
        private bool _isPreloaded;

        public void initialize(Stage stage)
        {
            new BackgroundView(this, stage);
            new LanesView(this, stage);
            new WallsView(this, stage);
            new EntitiesView(this, stage);
            _effectsView = new EffectsView(this, stage);
            new HeroView(this, stage);
            // Game.setupStage adds at most one other hero, under the goal's type.
            OtherHero otherHero = stage.OtherHeroManager.getHero(stage.Game.Goal.getGoal().type);
            if (otherHero != null)
            {
                new HeroView(this, stage, otherHero);
            }
            new BGM(this, stage);

            addUpDownBtns(stage);
            Ready ready = new Ready(stage);
            addHelper(ready.viewUpdate, ready.releaseGameObjects);
            BoostShop boostShop = new BoostShop(stage);
            addHelper(boostShop.viewUpdate, boostShop.releaseGameObjects);
            InterstageShop interstageShop = new InterstageShop(stage);
            addHelper(interstageShop.viewUpdate, interstageShop.releaseGameObjects);
            Complete complete = new Complete(stage);
            addHelper(complete.viewUpdate, complete.releaseGameObjects);

            addPopup(new PausePopup(this, stage));
            addPopup(new ContinuePopup(this, stage));
            addPopup(new OptionPopup(this, stage));
            addPopup(new DailyStageRankPopup(this, stage));
            addPopup(new DailyContestRankPopup(this, stage));
            addPopup(new BuyCoinsPopup(this, stage));
            addPopup(new LackOfDiamondsConfirmPopup(this, stage));
            addPopup(new BuyDiamondsPopup(this, stage));
            addPopup(new ConfirmPopup(this, stage));
            addPopup(new ResourceConfirmPopup(this, stage));

            // The complete screen's Next goes on to the chapter's next stage once this one is
            // cleared, as a following stage that keeps the run's lives.
            GameObject next = misc.ViewHelper.setupButton("/Game/Complete/Next", () => goToNextStage(stage));
            next.SetActive(false);
            stage.StateController.pushFuncTransit(typeof(Stage.State), Stage.State.COMPLETE,
                () => next.SetActive(PortalToGame.getNextStage() != null));
        }

        void goToNextStage(Stage stage)
        {
            PortalToGame.Stage nextStage = PortalToGame.getNextStage();
            if (nextStage == null)
            {
                return;
            }
            PlayerData.setChapterValue(nextStage.chapter.id, "lastPlayedStage", nextStage.index);
            PortalToGame.CurrentStage = nextStage;
            stage.StateController.transit(Stage.State.GOTONEXTSTAGE);
        }

        /// <summary>
        /// Shows every pooled effect once under the cover, so that none is first made mid-run.
        /// </summary>
        public void preload()
        {
            _effectsView.preload();
            _isPreloaded = true;
        }

        public bool isPreloaded()
        {
            return _isPreloaded;
        }

        public void releasePreloaded()
        {
            _effectsView.releasePreloaded();
            _isPreloaded = false;
        }
    }
}
