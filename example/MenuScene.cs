// The host's part: builds the "menu" scene (index 1, the garage) in code, as the editor's scene file would hold it.
using System.Collections.Generic;
using ColorPicker;
using DailyReward;
using Levels;
using LootboxMechanic;
using SingleplayerSubmenu;
using UI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityTemplateProjects.LootboxMechanic;
using UnityTemplateProjects.LootboxMechanic.Data;
using B = Example.Build;

namespace Example
{
    /// <summary>
    /// Builds the garage scene. The two prefab caches below let later builds reuse the same
    /// templates.
    /// </summary>
    public static class MenuScene
    {
        /// <summary>
        /// These are built once under Prefabs.Holder, and every later cell is instantiated from
        /// them.
        /// </summary>
        static InfiniteScrollCell prizeCellPrefab;
        static LevelCell levelCellPrefab;

        /// <summary>
        /// The garage: camera, floor, car position, Car_List and the menu canvas with every
        /// panel, built under a root that stays inactive until every field is set.
        /// </summary>
        public static void Build()
        {
            GameObject root = new GameObject("Menu");
            // AddComponent on an inactive object defers Awake and OnEnable. Every component here
            // therefore starts only at the final SetActive(true), after all its fields are filled.
            root.SetActive(false);
            Transform r = root.transform;

            // Car.Awake (the garage car) reads Camera.main.
            GameObject cam = B.Obj("Main Camera", r, typeof(Camera), typeof(AudioListener));
            // Camera.main finds the camera by this tag.
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0, 1.5f, -6);
            BoxCollider floor = B.Add<BoxCollider>("Floor", r);
            floor.size = new Vector3(40, 1, 40);
            // The 40 x 40 slab is 1 unit thick and centred at y -0.5, so its top face is at y 0.
            floor.transform.position = new Vector3(0, -0.5f, 0);
            Transform carPos = B.Obj("car_pos", r).transform;

            Car_List carList = B.Add<Car_List>("Car_List", r);
            carList.cars = Prefabs.CarNames;
            // cars_icons runs parallel to cars: icon i is the sprite named after car i.
            carList.cars_icons = new Sprite[carList.cars.Length];
            for (int i = 0; i < carList.cars.Length; i++)
                carList.cars_icons[i] = B.Sprite(carList.cars[i]);


            Transform c = B.Obj("Canvas", r, typeof(Canvas), typeof(CanvasScaler)).transform;
            Menu menu = c.gameObject.AddComponent<Menu>();
            menu.car_pos = carPos;
            // The vinyl sprite sets are one asset, shared with the cars.
            menu.vinyl_manager = Prefabs.Vinyls;
            menu.selectedColor = Color.white;
            menu.bank_text = B.Text("Bank", c);
            // This Box holds its own prize list. The OpenBox handler copies
            // menu.GetPrizes(BoxType.Big) rather than sharing that list.
            menu.boxes = new List<Box> { new Box(BoxType.Big, Assets.BigBoxPrizes(), 3) };

            // Play, shop (with the store's coin purchase), mystery-box list, car market.
            B.Button("GoSingle", c, menu.GoSingle);
            B.Button("GoIAP", c, menu.GoIAP);
            menu.iap_panel = B.Panel("IAPPanel", c, false);
            // Bought coins reach the bank only when the store answers paid, which its stand-in never does.
            B.Button("AddCash", menu.iap_panel.transform, () =>
            {
                if (Store.Purchase("coins_10000"))
                    menu.AddCashToBank(10000);
            });
            B.Button("CloseIAP", menu.iap_panel.transform, () => menu.iap_panel.SetActive(false));
            B.Button("OpenMisteryBoxPanel", c, () => menu.BuyMisteryBoxPanelToggle(true));
            menu.mistery_box_panel = B.Panel("MisteryBoxPanel", c, false);
            B.Button("CloseMisteryBoxPanel", menu.mistery_box_panel.transform, () => menu.BuyMisteryBoxPanelToggle(false));
            for (int i = 0; i < Prefabs.CarNames.Length; i++)
            {
                // The loop variable is copied because a C# for-loop variable is shared across
                // iterations. Capturing i directly would give every button the final value,
                // CarNames.Length.
                int id = i;
                B.Button("GoNewCars" + i, c, () => menu.GoNewCars(id));
            }
            menu.new_cars_panel = B.Panel("NewCarsPanel", c, false);
            menu.new_car_name = B.Text("NewCarName", menu.new_cars_panel.transform);
            menu.new_car_price = B.Text("NewCarPrice", menu.new_cars_panel.transform);
            B.Button("CloseNewCars", menu.new_cars_panel.transform, () => menu.new_cars_panel.SetActive(false));

            menu.fuel_system = BuildFuel(c);
            BuildDailyReward(c, menu);
            BuildCarSale(c, menu);
            FakeTimer offer = B.Add<FakeTimer>("OfferTimer", c);
            B.Set(offer, "timerText", B.Text("OfferTime", offer.transform));
            menu.level_controller = BuildLevels(c, menu);
            BuildBoxPurchase(c, menu);
            BuildMisteryBox(c, menu);
            BuildPaint(c, menu);
            BuildSingleplayer(c);

            // The vinyl button's icon cycles through the logos.
            Vinyls_Button vinylsButton = B.Add<Vinyls_Button>("Vinyls_Button", c);
            vinylsButton.icon = B.Add<Image>("VinylsIcon", vinylsButton.transform);

            // Every Awake and OnEnable under the root runs here, with all references already set.
            root.SetActive(true);
        }

        /// <summary>Fuel count, low-fuel popup and its reward button.</summary>
        static FuelSystem BuildFuel(Transform c)
        {
            FuelSystem fuel = B.Add<FuelSystem>("Fuel", c);
            Transform f = fuel.transform;
            B.Set(fuel, "fuelCountText", B.Text("FuelCount", f));
            GameObject popup = B.Panel("LowFuelPopup", f, false);
            B.Set(fuel, "lowFuelPopup", popup);
            B.Set(fuel, "popupHeaderText", B.Text("FuelPopupHeader", popup.transform));
            B.Set(fuel, "timeToUpdateFuelText", B.Text("TimeToUpdateFuel", popup.transform));
            B.Button("ShowRewardAd", popup.transform, fuel.ShowRewardAd);
            B.Button("CloseFuelPopup", popup.transform, () => fuel.FuelPopupToggle(false));
            B.Button("OpenFuelPopup", f, () => fuel.FuelPopupToggle(true));
            return fuel;
        }

        /// <summary>The daily reward panel with seven day cells, its scroll and the skipped-day popup.</summary>
        static void BuildDailyReward(Transform c, Menu menu)
        {
            DailyRewardController daily = B.Add<DailyRewardController>("DailyReward", c);
            Transform d = daily.transform;
            B.Set(daily, "menu", menu);
            GameObject entry = B.Obj("DailyRewardEntry", d, typeof(DailyRewardUnlockedChecker));
            B.Button("OpenDailyReward", entry.transform, () => daily.DailyRewardPanelToggle(true));

            GameObject panel = B.Panel("DailyRewardPanel", d, false);
            Transform p = panel.transform;
            B.Set(daily, "dailyRewardPanel", panel);
            B.Set(daily, "dayText", B.Text("DailyRewardDay", p));
            B.Set(daily, "timerText", B.Text("DailyRewardTimer", p));
            B.Set(daily, "buttonGetReward", B.Button("GetReward", p, daily.GetReward).gameObject);
            B.Set(daily, "buttonGetRewardX2", B.Button("GetRewardX2", p, daily.GetRewardX2).gameObject);
            B.Button("CloseDailyReward", p, () => daily.DailyRewardPanelToggle(false));
            GameObject skipped = B.Panel("RewardSkippedPopup", p, false);
            B.Set(daily, "rewardSkippedPopup", skipped);
            B.Button("ContinueFromCurrentDay", skipped.transform, daily.ContinueFromCurrentDay);
            B.Button("ResetProgress", skipped.transform, daily.ResetProgress);

            // The daily rewards are seven days; the cell array and the scroll content below are
            // both sized from this array's length.
            DayReward[] rewards =
            {
                Day(100, 0, null),
                Day(200, 1, null),
                Day(300, 0, null),
                Day(0, 2, null),
                Day(500, 0, null),
                Day(700, 2, null),
                Day(1000, 0, Assets.Prize(PrizeType.BodyPart, "Wing spoiler", "CAR_0", "Spoiler", null, 2)),
            };
            daily.rewards = rewards;

            // The content is 200 units per day, 7 x 200 = 1400, shown through a 400-wide viewport.
            ScrollRect scroll = Scroll("DailyRewardScroll", p, 400, rewards.Length * 200);
            DailyRewardCell[] cells = new DailyRewardCell[rewards.Length];
            for (int i = 0; i < cells.Length; i++)
                cells[i] = DayCell(i + 1, scroll.content, 100 + 200 * i);
            // The controller and the scroller get the same array, so both see the same cells in
            // day order.
            B.Set(daily, "cells", cells);
            ScrollCellsController scroller = scroll.gameObject.AddComponent<ScrollCellsController>();
            B.Set(scroller, "cells", cells);
            B.Set(scroller, "scrollRect", scroll);
            B.Set(scroller, "contentRectTransform", scroll.content);
            B.Set(scroller, "viewportRectTransform", scroll.viewport);
            // 0.5 matches the sizeFactor of the level picker and the box strips.
            B.Set(scroller, "sizeFactor", 0.5f);
            B.Set(daily, "scrollCellsController", scroller);
        }

        static DayReward Day(int coins, int fuel, Prize special)
        {
            return new DayReward { CoinsCount = coins, FuelCount = fuel, SpecialPrize = special };
        }

        static DailyRewardCell DayCell(int day, RectTransform content, float x)
        {
            // The "Day" + day prefix keeps child names unique across the seven cells that share
            // one content.
            string n = "Day" + day;
            DailyRewardCell cell = B.Add<DailyRewardCell>(n, content);
            cell.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, 0);
            Transform s = B.Obj(n + "SizePanel", cell.transform).transform;
            B.Set(cell, "sizePanelRectTransform", s.GetComponent<RectTransform>());
            B.Set(cell, "dayText", B.Text(n + "Title", s));
            B.Set(cell, "cover", B.Text(n + "Cover", s, "LOCKED").gameObject);
            GameObject coins = B.Obj(n + "CoinsPrize", s);
            B.Set(cell, "coinsPrizeGO", coins);
            B.Set(cell, "coinsCountText", B.Text(n + "Coins", coins.transform));
            B.Set(cell, "coinsX2CountText", B.Text(n + "CoinsX2", coins.transform));
            GameObject fuel = B.Obj(n + "FuelPrize", s);
            B.Set(cell, "fuelPrizeGO", fuel);
            B.Set(cell, "fuelCountText", B.Text(n + "Fuel", fuel.transform));
            B.Set(cell, "fuelX2CountText", B.Text(n + "FuelX2", fuel.transform));
            GameObject special = B.Obj(n + "SpecialPrize", s);
            B.Set(cell, "specialPrizeGO", special);
            B.Set(cell, "specialPrizeText", B.Text(n + "SpecialName", special.transform));
            B.Set(cell, "specialPrizeImage", B.Add<Image>(n + "SpecialImage", special.transform));
            return cell;
        }

        /// <summary>The sale system, its popup every third menu load and the sale indicator.</summary>
        static void BuildCarSale(Transform c, Menu menu)
        {
            CarSaleSystem sales = B.Add<CarSaleSystem>("CarSaleSystem", c);
            B.Set(sales, "salesCount", 1);
            // Every car index, 0 to CarNames.Length - 1, can be put on sale.
            int[] indexes = new int[Prefabs.CarNames.Length];
            for (int i = 0; i < indexes.Length; i++)
                indexes[i] = i;
            B.Set(sales, "saleCarsIndexes", indexes);
            // Sales run on the first day of each three-day period.
            B.Set(sales, "discountInEndOfPeriod", false);

            CarSalePopupController popupController = B.Add<CarSalePopupController>("CarSalePopupController", c);
            GameObject popup = B.Panel("CarSalePopup", popupController.transform, false);
            B.Set(popupController, "salesPopup", popup);
            B.Set(popupController, "salesText", B.Text("SalesText", popup.transform));
            B.Set(popupController, "saleSystem", sales);
            B.Set(popupController, "menu", menu);
            // With 3, this popup follows the every-third-menu-load rule in the summary above.
            B.Set(popupController, "timeToOpen", 3);
            B.Button("OpenCarMarket", popup.transform, popupController.OpenCarMarket);
            B.Button("CloseCarSalePopup", popup.transform, popupController.ClosePopup);

            SalesIndicator indicator = B.Add<SalesIndicator>("SalesIndicator", c);
            B.Set(indicator, "saleSystem", sales);
            B.Text("SaleBadge", indicator.transform, "SALE");
        }

        /// <summary>The level picker (cells from the level cell prefab) and its panel.</summary>
        static MenuLevelController BuildLevels(Transform c, Menu menu)
        {
            MenuLevelController levels = B.Add<MenuLevelController>("MenuLevelController", c);
            LevelsSO so = Assets.Levels;
            B.Set(levels, "levelsSo", so);
            B.Set(levels, "menu", menu);
            B.Button("OpenLevels", levels.transform, () => levels.LevelsPanelToggle(true));
            GameObject panel = B.Panel("LevelsPanel", levels.transform, false);
            Transform p = panel.transform;
            B.Set(levels, "levelsPanel", panel);
            B.Set(levels, "titleText", B.Text("LevelTitle", p));
            B.Set(levels, "rewardText", B.Text("LevelReward", p));
            B.Set(levels, "timeText", B.Text("LevelTime", p));
            B.Set(levels, "pointsText", B.Text("LevelPoints", p));
            GameObject prize = B.Obj("LevelPrize", p);
            B.Set(levels, "specialPrize", prize);
            B.Set(levels, "specialPrizeImage", B.Add<Image>("LevelPrizeImage", prize.transform));
            B.Set(levels, "specialPrizeText", B.Text("LevelPrizeName", prize.transform));
            B.Set(levels, "startButton", B.Button("PlayLevel", p, levels.PlayLevelButtonClickHandler));
            B.Button("NextLevel", p, levels.Next);
            B.Button("PrevLevel", p, levels.Prev);
            B.Button("CloseLevels", p, () => levels.LevelsPanelToggle(false));

            // The content is one 200-wide slot per level; four levels give 800.
            ScrollRect scroll = Scroll("LevelsScroll", p, 400, so.Levels.Length * 200);
            B.Set(levels, "scrollRect", scroll);
            B.Set(levels, "contentRectTransform", scroll.content);
            B.Set(levels, "viewportRectTransform", scroll.viewport);
            B.Set(levels, "sizeFactor", 0.5f);
            B.Set(levels, "smothScrollSpeed", 10f);
            B.Set(levels, "cutoffScrollValue", 0.001f);
            LevelCell prefab = LevelCellPrefab();
            B.Set(levels, "levelCellPrefab", prefab);
            LevelCell[] cells = new LevelCell[so.Levels.Length];
            for (int i = 0; i < cells.Length; i++)
            {
                // Each cell's button is named after its level ("Level1"...) and selects it.
                cells[i] = Object.Instantiate(prefab, scroll.content);
                // Every instance inherits the prefab's child names ("Title", "Cover",
                // "CheckMark"), so each is renamed with its level number to stay unique.
                cells[i].name = "Level" + (i + 1);
                // The spacing matches the daily reward cells: level 1 at x 100, level 4 at x 700.
                cells[i].CellRectTransform.anchoredPosition = new Vector2(100 + 200 * i, 0);
                cells[i].Title.text = "LEVEL " + (i + 1);
                cells[i].Title.name = "Level" + (i + 1) + "Title";
                cells[i].Cover.name = "Level" + (i + 1) + "Cover";
                cells[i].CheckMark.name = "Level" + (i + 1) + "Passed";
                // This indexes MapSprites by the level's MapIndex, so every MapIndex must be below
                // MapSprites.Length.
                cells[i].Icon.sprite = so.MapSprites[so.Levels[i].MapIndex];
            }
            B.Set(levels, "levelViews", cells);
            return levels;
        }

        /// <summary>A level cell: its button, map icon, title, lock cover and check mark.</summary>
        static LevelCell LevelCellPrefab()
        {
            // The template is built only once. Later calls return it even from another build of
            // this scene.
            if (levelCellPrefab != null)
                return levelCellPrefab;
            // The Button is added with the object so that LevelButton below can read it back.
            GameObject go = B.Obj("LevelCell", Prefabs.Holder, typeof(Button));
            LevelCell cell = go.AddComponent<LevelCell>();
            Transform s = B.Obj("SizePanel", go.transform).transform;
            cell.Icon = B.Add<Image>("Icon", s);
            cell.Title = B.Text("Title", s);
            B.Set(cell, "cover", B.Text("Cover", s, "LOCKED").gameObject);
            B.Set(cell, "checkMark", B.Text("CheckMark", s, "PASSED").gameObject);
            cell.LevelButton = go.GetComponent<Button>();
            B.Set(cell, "sizePanelRectTransform", s.GetComponent<RectTransform>());
            B.Set(cell, "cellRectTransform", go.GetComponent<RectTransform>());
            levelCellPrefab = cell;
            return cell;
        }

        /// <summary>The box purchase request popup with its prize strip.</summary>
        static void BuildBoxPurchase(Transform c, Menu menu)
        {
            BoxPurchasePopupController box = B.Add<BoxPurchasePopupController>("BoxPurchase", c);
            GameObject popup = B.Panel("BoxPurchasePopup", box.transform, false);
            B.Set(box, "menu", menu);
            B.Set(box, "boxPurchaseRequestPopup", popup);
            B.Set(box, "sceneTransitionNumberToOpenBoxPurchasePopup", 3);
            // 1600 is eight 200-wide cells, which is the number of prizes BigBoxPrizes returns.
            ScrollRect scroll = Scroll("BoxPrizesScroll", popup.transform, 400, 1600);
            B.Set(box, "scrollRect", scroll);
            B.Set(box, "contentRectTransform", scroll.content);
            B.Set(box, "viewportRectTransform", scroll.viewport);
            B.Set(box, "sizeFactor", 0.5f);
            B.Set(box, "scrollSpeed", 0.5f);
            B.Set(box, "cellPrefab", PrizeCellPrefab());
            B.Button("OpenMiteryBoxesList", popup.transform, box.OpenMiteryBoxesList);
            B.Button("CloseBoxPurchasePopup", popup.transform, () => box.BoxPurchaseRequestPopupToggle(false));
        }

        /// <summary>A prize cell of the box strips: size panel, icon and prize name.</summary>
        static InfiniteScrollCell PrizeCellPrefab()
        {
            // This is shared by the box purchase strip and the mystery box strip, so both use one
            // template.
            if (prizeCellPrefab != null)
                return prizeCellPrefab;
            InfiniteScrollCell cell = B.Add<InfiniteScrollCell>("PrizeCell", Prefabs.Holder);
            Transform s = B.Obj("SizePanel", cell.transform).transform;
            Image icon = B.Add<Image>("PrizeIcon", s);
            B.Set(cell, "sizeFactor", 0.5f);
            B.Set(cell, "prizeInfo", B.Text("PrizeInfo", s));
            B.Set(cell, "prizeImage", icon);
            B.Set(cell, "cellRectTransform", cell.GetComponent<RectTransform>());
            B.Set(cell, "iconRectTransform", icon.rectTransform);
            B.Set(cell, "sizePanelRectTransform", s.GetComponent<RectTransform>());
            prizeCellPrefab = cell;
            return cell;
        }

        /// <summary>
        /// The mystery box (box, endless prize strip, flash, won prize), shown when a box is
        /// opened, and the "OpenBox" entry in the mystery-box list.
        /// </summary>
        static void BuildMisteryBox(Transform c, Menu menu)
        {
            GameObject go = B.Panel("MisteryBox", c, false);
            MisteryBoxController box = go.AddComponent<MisteryBoxController>();
            Transform m = go.transform;
            GameObject boxPanel = B.Obj("BoxPanel", m);
            B.Set(box, "boxPanel", boxPanel);
            B.Set(box, "boxAnimator", B.Add<Animator>("Box", boxPanel.transform));
            B.Set(box, "caseSizeText", B.Text("CaseSize", boxPanel.transform));
            GameObject scrollPanel = B.Obj("ScrollPanel", m);
            B.Set(box, "scrollPanel", scrollPanel);
            // The viewport width must agree with scrollRectWidth below; both are 800.
            ScrollRect scroll = Scroll("PrizeStrip", scrollPanel.transform, 800, 1600);
            // Eight strip cells at 200 spacing fill the 1600-wide content: x 100 to 1500.
            for (int i = 0; i < 8; i++)
            {
                InfiniteScrollCell cell = Object.Instantiate(PrizeCellPrefab(), scroll.content);
                cell.name = "StripCell" + i;
                cell.CellRectTransform.anchoredPosition = new Vector2(100 + 200 * i, 0);
            }
            InfiniteScrollToMisteryBox strip = scroll.gameObject.AddComponent<InfiniteScrollToMisteryBox>();
            B.Set(strip, "scrollRect", scroll);
            B.Set(strip, "scrollSpeed", 5f);
            B.Set(strip, "stopSpeed", 10f);
            B.Set(strip, "physicalScaleValue", 1f);
            B.Set(strip, "scrollRectWidth", 800f);
            B.Set(box, "infiniteScrollToMisteryBox", strip);
            B.Set(box, "flashAnimator", B.Add<Animator>("Flash", m));
            B.Set(box, "flashTimeInMs", 300);
            GameObject shown = B.Obj("ShowingPrizePanel", m);
            B.Set(box, "showingPrizePanel", shown);
            B.Set(box, "prizeImage", B.Add<Image>("WonPrizeImage", shown.transform));
            B.Set(box, "prizeNameTextInShowPrizePanel", B.Text("WonPrizeName", shown.transform));
            B.Button("ApplyPrizeAndContinue", shown.transform, box.ApplyPrizeAndContinue);

            // Nothing in src calls SetBox: a box comes from a store purchase, and the store's
            // stand-in answers unpaid. When paid, this does what the purchase callback would: the
            // Big box (a copy of its prizes, as attempts remove won prizes) with three attempts,
            // then the first attempt.
            B.Button("OpenBox", menu.mistery_box_panel.transform, () =>
            {
                if (!Store.Purchase("big_box"))
                    return;
                box.SetBox(new Box(BoxType.Big, new List<Prize>(menu.GetPrizes(BoxType.Big)), 3));
                box.StartNewAttempt();
            });
        }

        /// <summary>The colour picker (palette, hue slider, indicator) with the car paint controller.</summary>
        static void BuildPaint(Transform c, Menu menu)
        {
            GameObject go = B.Obj("Paint", c);
            // The type is fully qualified because the namespace ColorPicker and the class share a
            // name.
            ColorPicker.ColorPicker picker = go.AddComponent<ColorPicker.ColorPicker>();
            CarPaintController paint = go.AddComponent<CarPaintController>();
            Image palette = B.Add<Image>("Palette", go.transform);
            // An overlay canvas: the palette spans screen x 860..1060, y 200..400.
            palette.rectTransform.sizeDelta = new Vector2(200, 200);
            palette.rectTransform.localPosition = new Vector3(960, 300, 0);
            B.Set(picker, "paletteImage", palette);
            B.Set(picker, "paletteRect", palette.rectTransform);
            B.Set(picker, "hueSlider", B.Add<Slider>("HueSlider", go.transform));
            B.Set(picker, "colorIndicator", B.Add<Image>("ColorIndicator", palette.transform));
            // The picker gets the overlay canvas that the palette coordinates in the comment above
            // refer to.
            B.Set(picker, "canvas", c.GetComponent<Canvas>());
            B.Set(paint, "colorPicker", picker);
            B.Set(paint, "menu", menu);
            B.Button("ResetColorToWhite", go.transform, paint.ResetColorToWhite);
            B.Button("ResetColor", go.transform, menu.ResetColor);
            // Stands for the vinyl being edited (Car.AddVinyl in edit mode would set it; nothing in src does).
            menu.car_vinyl = B.Add<Image>("CarVinyl", go.transform).rectTransform;
            B.Button("ResetVinylColor", go.transform, menu.ResetVinylColor);
        }

        /// <summary>Single-player progress: open-world events and levels.</summary>
        static void BuildSingleplayer(Transform c)
        {
            SingleplayerSubmenuUI sp = B.Add<SingleplayerSubmenuUI>("SingleplayerSubmenu", c);
            B.Set(sp, "openWorldSlider", Percent("OpenWorld", sp.transform));
            B.Set(sp, "levelsSlider", Percent("Levels", sp.transform));
            B.Set(sp, "levelsSo", Assets.Levels);
            // Gameplay_UI seeds and tracks 400 open-world events.
            B.Set(sp, "eventsCount", 400);
            // levelsCount is read from the asset, so the progress slider stays in step with the
            // number of levels.
            B.Set(sp, "levelsCount", Assets.Levels.Levels.Length);
        }

        static SliderWithPercent Percent(string name, Transform parent)
        {
            // Each slider gets the name prefix plus "Progress", "Slider" and "Percent", so the two
            // sliders' parts do not clash.
            SliderWithPercent s = B.Add<SliderWithPercent>(name + "Progress", parent);
            B.Set(s, "slider", B.Add<Slider>(name + "Slider", s.transform));
            B.Set(s, "percentText", B.Text(name + "Percent", s.transform));
            return s;
        }

        /// <summary>A horizontal scroll view: ScrollRect with a viewport of that width and content of that width.</summary>
        static ScrollRect Scroll(string name, Transform parent, float viewportWidth, float contentWidth)
        {
            ScrollRect scroll = B.Add<ScrollRect>(name, parent);
            // Scrolling is horizontal only; every view here is 300 high.
            scroll.vertical = false;
            scroll.viewport = B.Obj("Viewport", scroll.transform).GetComponent<RectTransform>();
            scroll.viewport.sizeDelta = new Vector2(viewportWidth, 300);
            scroll.content = B.Obj("Content", scroll.viewport).GetComponent<RectTransform>();
            scroll.content.sizeDelta = new Vector2(contentWidth, 300);
            // The ScrollRect is given the viewport's size, so the visible area is exactly the
            // viewport width.
            scroll.GetComponent<RectTransform>().sizeDelta = scroll.viewport.sizeDelta;
            return scroll;
        }
    }
}
