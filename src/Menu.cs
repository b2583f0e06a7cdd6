using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Levels;
using UnityTemplateProjects.LootboxMechanic.Data;

/// <summary>
/// The garage menu: shows the bank and the selected car, applies prizes to the saved game and
/// starts the city.
/// </summary>
public class Menu : MonoBehaviour
{
    public Car car;
    public string[] cars;
    public Vinyls vinyl_manager;
    public RectTransform car_vinyl;
    public RectTransform car_vinyl_mirrored;
    public Color selectedColor;
    public bool paint_mod;
    public bool daily_reward_mode;
    public bool levels_mode;
    public bool purchase_request_mod;

    public Transform car_pos;
    public Text bank_text;
    public GameObject iap_panel;
    public GameObject mistery_box_panel;
    public GameObject new_cars_panel;
    public Text new_car_name;
    public Text new_car_price;
    public List<Box> boxes;
    public FuelSystem fuel_system;
    public MenuLevelController level_controller;

    void Awake()
    {
        // Reaching the garage unlocks the daily reward.
        ObscuredPrefs.SetBool("dailyRewardUnlocked", true);
    }

    void Start()
    {
        cars = FindObjectOfType<Car_List>().cars;
        // The first car is given when the player has none, so the city has one to spawn.
        string car_key = "CAR_" + ObscuredPrefs.GetInt("Car");
        if (string.IsNullOrEmpty(ObscuredPrefs.GetString(car_key)))
            ObscuredPrefs.SetString(car_key, cars[0]);
        GameObject garage_car = (GameObject)Instantiate(Resources.Load("Cars/" + ObscuredPrefs.GetString(car_key)), car_pos.position, car_pos.rotation);
        car = garage_car.GetComponent<Car>();
        car.name = car_key;
        car.Driveble = false;
        ShowBank();
        level_controller.GiveSpecialPrizeAndChangeLevelIfPlayerWon();
    }

    void ShowBank()
    {
        bank_text.text = ObscuredPrefs.GetInt("Bank").ToString("#,##0") + " C";
    }

    public void AddCashToBank(int cash)
    {
        ObscuredPrefs.SetInt("Bank", ObscuredPrefs.GetInt("Bank") + cash);
        ShowBank();
    }

    /// <summary>
    /// Key names the car object and Key2 the part, so each prize lands on the key the car reads.
    /// </summary>
    public void Win_Prize(Prize prize)
    {
        switch (prize.Type)
        {
            case PrizeType.Coins:
                AddCashToBank(prize.Value);
                break;
            case PrizeType.Engine:
                ObscuredPrefs.SetInt(prize.Key + prize.EnginePart, prize.Value);
                break;
            case PrizeType.Wheel:
                ObscuredPrefs.SetInt(prize.Key + "Wheel" + prize.Value + "Owned", 1);
                break;
            case PrizeType.BodyPart:
                ObscuredPrefs.SetInt(prize.Key + prize.Key2, prize.Value);
                break;
        }
    }

    public List<Prize> GetPrizes(BoxType type)
    {
        foreach (Box box in boxes)
            if (box.BoxType == type)
                return box.Prizes;
        return new List<Prize>();
    }

    public void ResetColor()
    {
        Vector3 chameleon = ObscuredPrefs.GetVector3(car.name + "BodyColorChameleon");
        car.SetBodyColor(selectedColor, new Color(chameleon.x, chameleon.y, chameleon.z));
        ObscuredPrefs.SetVector3(car.name + "BodyColor", new Vector3(selectedColor.r, selectedColor.g, selectedColor.b));
    }

    public void ResetVinylColor()
    {
        car_vinyl.GetComponent<Image>().color = selectedColor;
        if (car_vinyl_mirrored)
            car_vinyl_mirrored.GetComponent<Image>().color = selectedColor;
    }

    /// <summary>
    /// A race start costs one fuel; without fuel CanStartRace shows the low-fuel popup instead.
    /// </summary>
    public void GoSingle()
    {
        if (fuel_system.CanStartRace())
            Application.LoadLevelAsync("open_city");
    }

    public void GoIAP()
    {
        iap_panel.SetActive(true);
    }

    public void BuyMisteryBoxPanelToggle(bool toggle)
    {
        mistery_box_panel.SetActive(toggle);
    }

    public void GoNewCars(int id)
    {
        new_cars_panel.SetActive(true);
        new_car_name.text = cars[id];
        new_car_price.text = ((GameObject)Resources.Load("Cars/" + cars[id])).GetComponent<Car>().price.ToString("#,##0") + " C";
    }
}
