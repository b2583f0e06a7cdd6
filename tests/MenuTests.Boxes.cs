using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Example;
using UnityEngine.UI;
using UnityTemplateProjects.LootboxMechanic.Data;
using Xunit;

namespace Tests
{
    /// <summary>Car sale, box purchase popup, mystery box.</summary>
    public partial class MenuTests
    {
        static long NowSeconds => FakeTimer.NowTimeInSeconds();

        /// <summary>A sale period started that many seconds ago, with these cars drawn.</summary>
        static void SalePeriod(long secondsAgo, params byte[] cars)
        {
            ObscuredPrefs.SetLong("startCounting", NowSeconds - secondsAgo);
            ObscuredPrefs.SetByteArray("indexArray", cars);
        }

        [Fact]
        public void CarSale_PopupOnThirdLoadNamesSaleCarAndOpensMarket()
        {
            SalePeriod(3600, 1);
            Load("menu");
            Reload();
            Assert.False(Shown("CarSalePopup"));
            Reload();
            Assert.Equal("Roadster", Text("SalesText"));
            Assert.True(Shown("SaleBadge"));
            Type("click OpenCarMarket");
            Assert.False(Shown("CarSalePopup"));
            Assert.Equal("Roadster", Text("NewCarName"));
            Assert.Equal(0, ObscuredPrefs.GetInt("sceneOpenCount_1"));
        }

        [Fact]
        public void CarSale_DrawnOncePerThreeDaysOnSaleTheFirstDay()
        {
            // First run: one car drawn from the sale list, the period starts now, on sale from its first second.
            Load("menu");
            Assert.True(Shown("SaleBadge"));
            byte[] drawn = ObscuredPrefs.GetByteArray("indexArray");
            Assert.Single(drawn);
            Assert.InRange(drawn[0], 0, 1);
            Assert.InRange(NowSeconds - ObscuredPrefs.GetLong("startCounting"), 0, 2);
            // First day: on sale, for the rest of that day.
            SalePeriod(3600, 1);
            Reload();
            CarSaleSystem sale = Find<CarSaleSystem>();
            Assert.True(sale.CarDiscount(1) && !sale.CarDiscount(0));
            Assert.InRange(sale.RemainingDiscountTimeInSeconds, 82790, 82800);
            // Later in the period: no sale, no new draw.
            SalePeriod(36 * 3600, 1);
            long start = ObscuredPrefs.GetLong("startCounting");
            Reload();
            Assert.False(Shown("SaleBadge"));
            Assert.False(Find<CarSaleSystem>().CarDiscount(1));
            Assert.Equal(start, ObscuredPrefs.GetLong("startCounting"));
            // Period over: a new draw and a new period.
            SalePeriod(3 * 86400 + 10, 7);
            Reload();
            Assert.InRange(ObscuredPrefs.GetByteArray("indexArray")[0], 0, 1);
            Assert.InRange(NowSeconds - ObscuredPrefs.GetLong("startCounting"), 0, 2);
        }

        [Fact]
        public void BoxPurchasePopup_EveryThirdLoadShowsBigBoxPrizes()
        {
            Load("menu");
            Reload();
            Assert.False(Shown("BoxPurchasePopup"));
            Reload();
            var shown = Program.Find<ScrollRect>("BoxPrizesScroll").content.GetComponentsInChildren<Text>().Select(t => t.text);
            Assert.Equal(Assets.BigBoxPrizes().Select(p => p.PrizeName).OrderBy(n => n), shown.OrderBy(n => n));
            // The strip scrolls from its end at the scene's speed (0.5 a second).
            Type("wait 1");
            Assert.InRange(Program.Find<ScrollRect>("BoxPrizesScroll").horizontalNormalizedPosition, 0.45f, 0.55f);
            Type("click OpenMiteryBoxesList");
            Assert.False(Shown("BoxPurchasePopup"));
            Assert.True(Shown("IAPPanel") && Shown("MisteryBoxPanel"));
            Reload();
            Assert.False(Shown("BoxPurchasePopup"));
        }

        /// <summary>Whether the prize's value is in the saved game where Menu.Win_Prize puts it.</summary>
        static bool Applied(Prize p, int bankBefore)
        {
            switch (p.Type)
            {
                case PrizeType.Coins: return ObscuredPrefs.GetInt("Bank") == bankBefore + p.Value;
                case PrizeType.Engine: return ObscuredPrefs.GetInt(p.Key + p.EnginePart) == p.Value;
                case PrizeType.Wheel: return ObscuredPrefs.GetInt(p.Key + "Wheel" + p.Value + "Owned") == 1;
                default: return ObscuredPrefs.GetInt(p.Key + p.Key2) == p.Value;
            }
        }

        [Fact]
        public void MisteryBox_ThreeAttemptsWinDistinctPrizesAppliedThenCloses()
        {
            Load("menu");
            Type("click OpenMisteryBoxPanel", "click OpenBox");
            Assert.False(Shown("MisteryBox"));
            UnityEngine.Purchasing.Store.paid = true;
            Type("click OpenBox");
            Assert.Contains("Big case", Text("CaseSize"));
            for (int attempt = 0; attempt < 3; attempt++)
            {
                WaitUntil(() => Shown("ShowingPrizePanel"));
                string name = Text("WonPrizeName");
                Prize prize = Assets.BigBoxPrizes().Single(p => p.PrizeName == name);
                int bank = ObscuredPrefs.GetInt("Bank");
                // The won prize left the box, so later attempts cannot draw it again.
                var box = (Box)Build.Get(Find<UnityTemplateProjects.LootboxMechanic.MisteryBoxController>(), "currentBox");
                Assert.Equal(7 - attempt, box.Prizes.Count);
                Assert.DoesNotContain(box.Prizes, p => p.PrizeName == name);
                Type("click ApplyPrizeAndContinue");
                Assert.True(Applied(prize, bank), name);
            }
            Assert.False(Shown("MisteryBox"));
            // The box's prizes were a copy: the menu's Big box still holds all eight.
            Assert.Equal(8, Find<Menu>().GetPrizes(BoxType.Big).Count);
            NoScriptErrors();
        }
    }
}
