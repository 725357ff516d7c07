/*
 * Maps each URL value to an external destination and opens it. It can be called from code through
 * URLOpen, or from the Button on the same object, whose click is wired to Target in Start. Review
 * opens the store review through ReviewUtil instead of an address. Store and the product entries
 * become market links built by StorePage from a package identifier, and the rest are fixed web
 * addresses. A value with no mapping yields null, and nothing opens.
 */
using UnityEngine;
using UnityEngine.UI;

using Util.Stores;

/// <summary>
/// 外部リンクを開く
/// </summary>
[RequireComponent(typeof(Button))]
public class OpenURL : MonoBehaviour
{	/// <summary>
	/// 開くURL種別
	/// </summary>
	public enum URL
	{	/// <summary>特定商取引に関する表示について</summary>
		/// <summary>
		/// Target is serialized, and Unity stores enum fields by number. Inserting or reordering
		/// members therefore changes which destination objects already set up in scenes will open.
		/// </summary>
		TermsOfService,
		/// <summary>ギガアップリ</summary>
		TalveraApp,
		/// <summary>Webアンケート</summary>
		Questionnaire,
		/// <summary>アプリレビュー</summary>
		Review,
		/// <summary>プライバシーポリシー</summary>
		PrivacyPolicy,
		/// <summary>アプリ配布ページ</summary>
		Store,
		/// <summary>特定商取引法</summary>
		Specified,

		#region 作品
		/// <summary>ゾンビの楽園</summary>
		Zompara,
		/// <summary>僕の考えた最強の将棋</summary>
		Shogi,
		/// <summary>僕の考えた最強のやわす</summary>
		Yabous,
		/// <summary>おかジャズ</summary>
		Okazus,
		/// <summary>おかジャズ2</summary>
		Okazuzenkoku,
		/// <summary>得田上 賢者</summary>
		Sden,
		/// <summary>岡田4</summary>
		Okazud,
		#endregion
	}

	/// <summary>
	/// URLを開く
	/// </summary>
	/// <param name="target">開くターゲット</param>
	public static void URLOpen(OpenURL.URL target)
	{	// レビューはレビュー画面を開く
		// Review is handled here because the switch has no arm for it.
		if (target == OpenURL.URL.Review)
		{	ReviewUtil.OpenReview(1403694499);
			return;
		}

		// 開くURLを決める
		var url = target switch
		{	// 特商法
			OpenURL.URL.TermsOfService => "http://www.games-portal.example/products/games/TermsOfService.html",
			// ギガアップ
			OpenURL.URL.TalveraApp => "http://www.games-portal.example/products/games/products.html",
			// アンケート
			OpenURL.URL.Questionnaire => "https://docs.google.com/forms/d/e/YOUR_FORM_ID/viewform?usp=sf_link",
			// プラポリ
			OpenURL.URL.PrivacyPolicy => "http://www.publisher.example/personal-information/",
			// アプリ配布ページ
			OpenURL.URL.Store => OpenURL.StorePage(1403694499, Application.identifier),
			// 表記
			OpenURL.URL.Specified => "http://www.games-portal.example/products/games/ros/SpecifiedCommercialTransactions_ros.html",

			#region 作品
			// ゾンパラ
			OpenURL.URL.Zompara => OpenURL.StorePage(1277624843, "jp.co.talvera.games.zombies.paradise"),
			// 将棋
			URL.Shogi => OpenURL.StorePage(1292537601, "jp.co.talvera.games.stealth.shogi"),
			// 僕やわす
			URL.Yabous => OpenURL.StorePage(1386508979, "jp.co.talvera.games.yabous"),
			// おかジャズ1
			URL.Okazus => OpenURL.StorePage(1296190132, "com.mineza.okazus"),
			// おかジャズ2
			URL.Okazuzenkoku => OpenURL.StorePage(1371807271, "com.mineza.okazuzenkoku"),
			// 得田上賢者
			OpenURL.URL.Sden => OpenURL.StorePage(1422947175, "jp.co.talvera.games.sden"),
			// 岡田4
			OpenURL.URL.Okazud => "http://www.games-portal.example/products/games/okazud",
			#endregion

			// 何もしない
			_ => null,
		};
		// Both the null from the default arm and an empty string stop here, so OpenURL is only
		// called with an address.
		if (string.IsNullOrEmpty(url)) return; // 無効なURLを弾く

		// 外部URLを開く
		Application.OpenURL(url);
	}
	/// <summary>
	/// ストアページを取得
	/// </summary>
	/// <param name="iosId">iOS ID</param>
	/// <param name="identifier">Identifier</param>
	/// <returns>ストアページ「market://details?id=<paramref name="identifier"/>」</returns>
	private static string StorePage(int iosId, string identifier) =>
		$"market://details?id={identifier}";

	/// <summary>
	/// Destination chosen in the inspector for this object's Button.
	/// </summary>
	[SerializeField]
	private OpenURL.URL Target;

	/// <summary>
	/// The listener reads Target when clicked, so changing Target at runtime changes where the
	/// button goes.
	/// </summary>
	private void Start() =>
		this.GetComponent<Button>().onClick.AddListener(() => OpenURL.URLOpen(this.Target)); // 押下時に指定URLを開く
}
