/*
 * Tests the spreadsheet-driven Localization. Workbook writes an XML spreadsheet with one worksheet
 * per sheet and one string cell per value; Boot registers it as the localization text asset and
 * loads it. Each test then reads strings, switches language, or checks the components that relabel
 * UI. Because the loaded state is static, Unload clears the private document, the language list
 * and the change listeners, and returns to English around every test.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Framework.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FrameworkLocalizationTests : IDisposable
{
    // Localization loads once per process: each test starts and ends with it unloaded, in English, unheard.
    public FrameworkLocalizationTests() { Unload(); }
    public void Dispose() { Unload(); }

    static void Unload()
    {
        // The cached document sits in a private static field, so it is nulled by reflection and
        // the next load reads the registered asset again.
        typeof(Localization).GetField("_xmlDoc", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Localization.Languages.Clear();
        Localization.onLanguageChanged.RemoveAllListeners();
        // Listeners are removed before English is set, so this reset reaches no test's listener.
        Localization.CurrentLanguage = Language.EN;
    }

    static string Workbook(params (string sheet, string[][] rows)[] sheets)
    {
        var xml = new StringBuilder("<?xml version=\"1.0\"?>\n<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\n");
        foreach (var (sheet, rows) in sheets)
        {
            xml.Append($" <Worksheet ss:Name=\"{sheet}\">\n  <Table>\n");
            foreach (var row in rows)
            {
                xml.Append("   <Row>");
                // Cell values are written without escaping, so they must not hold XML markup
                // characters.
                foreach (var cell in row) xml.Append($"<Cell><Data ss:Type=\"String\">{cell}</Data></Cell>");
                xml.Append("</Row>\n");
            }
            xml.Append("  </Table>\n </Worksheet>\n");
        }
        return xml.Append("</Workbook>\n").ToString();
    }

    /// <summary>
    /// Each sheet's first row is ID followed by the language codes. /%s marks a format slot, and
    /// /-s separates the parts of a split string, with empty parts dropped, as TIPS shows. PLAY
    /// appears in both sheets.
    /// </summary>
    static readonly string Xml = Workbook(
        ("Menu", new[]
        {
            new[] { "ID", "en", "ru" },
            new[] { "SCORE", "Score /%s of /%s", "Счёт /%s из /%s" },
            new[] { "TIPS", "Aim/-s//-s/Throw", "Целься/-s/Бросай" },
            new[] { "TITLE", "Spears", "Копья" },
            new[] { "PLAY", "Play", "Играть" },
        }),
        ("Game", new[]
        {
            new[] { "ID", "en", "ru" },
            new[] { "PLAY", "Go", "Вперёд" },
        }));

    static void Boot(Action build)
    {
        FwTest.Boot(build, () =>
        {
            Host.RegisterAsset("localization", new TextAsset(Xml));
            Localization.LoadLocalizationsFromResource("localization");
        });
    }

    [Fact]
    public void StringsLoadFormatSplitAndFollowTheLocale()
    {
        Boot(() => { });
        int changes = 0;
        Localization.onLanguageChanged.AddListener(() => changes++);

        Assert.Equal(new[] { "en", "ru" }, Localization.Languages);
        // Arguments fill the /%s slots in order, and IDs match regardless of case. A missing
        // argument leaves its slot as written; with three arguments the second slot reads 23.
        Assert.Equal("Score 3 of 10", Localization.GetString("SCORE", 3, 10));
        Assert.Equal("Score 3 of /%s", Localization.GetString("score", 3));
        Assert.Equal("Score 1 of 23", Localization.GetString("SCORE", 1, 2, 3));
        Assert.Equal(new[] { "Aim", "Throw" }, Localization.GetSplittedStrings("TIPS"));
        // An unknown ID comes back wrapped in !!, and the logged message names it lower-cased.
        Assert.Equal("!!nope!!", Localization.GetString("NOPE"));
        Assert.Contains(Host.Output, l => l.Contains("'nope' is not found"));

        // Three changes are heard: be_BY to RU, en_US back to EN, and ua to RU. de_DE leaves the
        // language on EN and raises none.
        Localization.SetLanguageFromLocale("de_DE");
        Assert.Equal(Language.EN, Localization.CurrentLanguage);
        Localization.SetLanguageFromLocale("be_BY");
        Assert.Equal(Language.RU, Localization.CurrentLanguage);
        Assert.Equal("Счёт 3 из 10", Localization.GetString("SCORE", 3, 10));
        Localization.SetLanguageFromLocale("en_US");
        Localization.SetLanguageFromLocale("ua");
        Assert.Equal(Language.RU, Localization.CurrentLanguage);
        Assert.Equal(3, changes);
    }

    [Fact]
    public void AnIdRepeatedInTwoSheetsIsFoundUnderItsSheetName()
    {
        Boot(() => { });
        // An ID found in two sheets is looked up as ID_sheet, with case ignored in both parts.
        Assert.Equal("Play", Localization.GetString("PLAY_Menu"));
        Assert.Equal("Go", Localization.GetString("play_game"));
    }

    [Fact]
    public void LabelsAndImagesFollowTheLanguage()
    {
        Sprite ru = Sprite.Create(new Texture2D(8, 4), new Rect(0, 0, 8, 4), new Vector2(0.5f, 0.5f));
        Sprite other = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
        Boot(() =>
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            var label = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            label.GetComponent<TextMeshProUGUI>().text = "TITLE";
            // The label starts with the ID, TITLE, as its text, and the localizator replaces it.
            label.AddComponent<TMPUGUILocalizator>();
            label.transform.SetParent(canvas.transform);
            var flag = new GameObject("Flag", typeof(RectTransform), typeof(Image));
            flag.GetComponent<Image>().sprite = other;
            // Only Russian has an image pair; in other languages the Image keeps the sprite it
            // started with.
            flag.AddComponent<UIImageLocalizator>().localizedImages = new[] { new LanguageImagePair { language = Language.RU, sprite = ru } };
            flag.transform.SetParent(canvas.transform);
        });
        Host.Frame();
        var text = Host.Find("Canvas/Label").GetComponent<TextMeshProUGUI>();
        var image = Host.Find("Canvas/Flag").GetComponent<Image>();
        Assert.Equal("Spears", text.text);
        Assert.Same(other, image.sprite);

        Localization.CurrentLanguage = Language.RU;
        Assert.Equal("Копья", text.text);
        Assert.Same(ru, image.sprite);
        // The image is resized to the Russian sprite's 8×4 pixels. UA, which has no pair of its
        // own, still shows the Russian sprite.
        Assert.Equal(new Vector2(8, 4), image.rectTransform.sizeDelta);
        Localization.CurrentLanguage = Language.UA;
        Assert.Same(ru, image.sprite);
        Localization.CurrentLanguage = Language.EN;
        Assert.Equal("Spears", text.text);
        Assert.Same(other, image.sprite);

        // Components that are inactive while the language changes catch up once they are active
        // again.
        text.gameObject.SetActive(false);
        image.gameObject.SetActive(false);
        Localization.CurrentLanguage = Language.RU;
        text.gameObject.SetActive(true);
        image.gameObject.SetActive(true);
        Assert.Equal("Копья", text.text);
        Assert.Same(ru, image.sprite);
        Assert.Empty(Host.Exceptions);
    }
}
