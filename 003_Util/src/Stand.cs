/*
 * Plays the visual side of one battle unit's action. StartActAnime stores the act, its targets and
 * a completion callback, then shows the skill name. ChangeActAnime lifts the unit's container into
 * the acting layer, fires an animator trigger and places any lead-in effects. ActAnime is public
 * and is also called by Landing after a jump; it launches the main effect, and iTween completion
 * messages usually lead on to EffectComplete. EffectComplete spawns hit effects, triggers "Damage"
 * on the targets and runs the callback. The Effects list carries spawned objects between these
 * phases, and ReturnFocus puts the container back where Awake found it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Util;
using Util.Coroutines;
using Util.Singleton;
using Util.Sounds;

public class Stand : MonoBehaviour
{
    public Unit.TeamType Team { get; set; }

    [SerializeField] private Animator Anime = default;
    [SerializeField] private Transform EffectCreatePos = default;
    [SerializeField] private Text SkillName = default;
    /// <summary>
    /// When Down has no sprite, Dead treats the unit as an enemy; when it has one, as an ally.
    /// </summary>
    [SerializeField] private Image Down = default;
    [SerializeField] private Image Weapon = default;
    public Image _Image = default;
    public Image TargetCursol = default;
    public Text Damage = default;
    /// <summary>
    /// Parent for hit effects spawned on this stand when it is another stand's target.
    /// </summary>
    public Transform HitEffectParent = default;
    /// <summary>
    /// Effect objects kept alive across phases of one act; EffectComplete destroys and clears them,
    /// and so does the FireArrow branch of ActAnime.
    /// </summary>
    readonly List<GameObject> Effects = new List<GameObject>();

    /// <summary>
    /// Act, Targets and OnComplete are set by StartActAnime; EffectComplete nulls Targets, so each
    /// new act needs a fresh StartActAnime before ChangeActAnime or ActAnime.
    /// </summary>
    ActData Act;
    Stand[] Targets;
    System.Action OnComplete;
    Transform Parent;
    int SiblingIndex;

    /// <summary>
    /// Records the container's parent and its sibling index, so ReturnFocus can undo the
    /// reparenting done in ChangeActAnime.
    /// </summary>
    void Awake()
    {
        Parent = transform.parent.parent;
        SiblingIndex = transform.parent.GetSiblingIndex();
    }

    public void StartActAnime(ActData act, Stand[] targets, System.Action onComplete, bool isFirst)
    {
        Act = act;
        Targets = targets;
        OnComplete = onComplete;

        SkillName.text = act.Name;
        Anime.SetTrigger("SkillName");
        // With isFirst true the change phase is left for a later call to the public
        // ChangeActAnime.
        if (!isFirst)
        {
            ChangeActAnime();
        }
    }
    public void ChangeActAnime()
    {
        // Moves the container, not the stand itself, so ReturnFocus restores the container.
        transform.parent.SetParent(BattleController.Instance.ActUnitParent);
        SetImage();
        // AnimeSpeed also divides the effect travel times in MovoTo and the Sagittarius
        // coroutines.
        Anime.speed = Act.AnimeSpeed;
        switch (Act.AnimeId)
        {
            case ActData.AnimeType.Normal:
                // Enemy mastery turns Normal into Tackle on the Act object itself, then shares the
                // trigger-by-name case, so the trigger is "Tackle" and later reads of AnimeId see
                // Tackle.
                if (Act.Mastery == ConstValue.MasteryType.Enemy)
                {
                    Act.AnimeId = ActData.AnimeType.Tackle;
                    goto case ActData.AnimeType.Rotate;
                }
                Anime.SetTrigger(GetAttackPattern(Act.Mastery));
                break;
            case ActData.AnimeType.Jump:
                Jump();
                break;
            case ActData.AnimeType.Rotate:
            case ActData.AnimeType.Swing:
            case ActData.AnimeType.Tackle:
                Anime.SetTrigger(Act.AnimeId.ToString());
                break;
            default:
                // Combined trigger: for example, any other AnimeId with Ax mastery gives
                // "<AnimeId>_Swing".
                Anime.SetTrigger($"{Act.AnimeId}_{GetAttackPattern(Act.Mastery)}");
                break;
        }
        // Lead-in effects: Target fires marker effects with no completion, FireArrow attaches a
        // kept fire aura, and Heart places a kept heart on each target.
        switch (Act.EffectId)
        {
            case ActData.EffectType.Target:
                MovoTo(Act.EffectId, false);
                break;
            case ActData.EffectType.FireArrow:
                AuraWeapon(ActData.EffectType.Aura_Fire, true);
                break;
            case ActData.EffectType.Heart:
                foreach (Stand stand in Targets)
                {
                    TargetEffect(stand, Act.EffectId, true);
                }
                break;
        }
    }
    /// <summary>
    /// Most branches end in EffectComplete through an iTween completion message; the aura branch
    /// does not call it here.
    /// </summary>
    public void ActAnime()
    {
        switch (Act.EffectId)
        {
            case ActData.EffectType.ShockWave:
            case ActData.EffectType.Bow:
            case ActData.EffectType.Shot_Ice:
                MovoTo(Act.EffectId, true);
                break;
            case ActData.EffectType.Aura_Thunder:
            case ActData.EffectType.Aura_Fire:
            case ActData.EffectType.Aura_Dragon:
            case ActData.EffectType.Aura_Bird:
                AuraWeapon(Act.EffectId, false);
                break;
            case ActData.EffectType.Sagittarius:
                StartCoroutine(SagittariusShot(4));
                break;
            case ActData.EffectType.BillionDollar:
                StartCoroutine(SagittariusShot(1));
                break;
            case ActData.EffectType.Throw_Ax:
                // The thrown axe stands in for the weapon sprite; SetImage turns the sprite back
                // on at the next act.
                MovoTo(Act.EffectId, true);
                Weapon.enabled = false;
                break;
            case ActData.EffectType.Target:
                // The real shot after the Target markers reuses the Bow prefab.
                MovoTo(ActData.EffectType.Bow, true);
                break;
            case ActData.EffectType.FireArrow:
                // Removes the fire aura from ChangeActAnime before the arrow flies.
                foreach (GameObject effect in Effects)
                {
                    Destroy(effect);
                }
                Effects.Clear();
                MovoTo(Act.EffectId, true);
                break;
            // Each Shot_ type flies its matching aura prefab as the projectile.
            case ActData.EffectType.Shot_Dragon:
                MovoTo(ActData.EffectType.Aura_Dragon, true);
                break;
            case ActData.EffectType.Shot_Fire:
                MovoTo(ActData.EffectType.Aura_Fire, true);
                break;
            case ActData.EffectType.Shot_Bird:
                MovoTo(ActData.EffectType.Aura_Bird, true);
                break;
            default:
                Debug.LogError($"謎なスキル　{Act.Name} : {Act.EffectId}");
                EffectComplete();
                break;
        }
    }
    /// <summary>
    /// Spawns one effect per target at EffectCreatePos and tweens it to that target. Travel time is
    /// 0.3 / max(1, AnimeSpeed): speed 2 gives 0.15s, while speed 0.5 stays 0.3s.
    /// </summary>
    void MovoTo(ActData.EffectType type, bool gotoComplete = true)
    {
        var baseHash = iTween.Hash(new object[] {
            "time", 0.3f/Mathf.Max(1,Act.AnimeSpeed),
            "easeType", iTween.EaseType.linear,
        });

        for (int i = 0; i < Targets.Length; i++)
        {
            // The prefab is indexed by the enum's integer value, so EffectPrefab must be ordered
            // like EffectType.
            GameObject effect = Instantiate(BattleController.Instance.EffectPrefab[(int)type],
                EffectCreatePos.position,
                BattleController.Instance.EffectPrefab[(int)type].transform.rotation,
                BattleController.Instance.EffectParent);
            switch (type)
            {
                case ActData.EffectType.Shot_Ice:
                    effect.transform.localScale = Vector3.zero;
                    break;
                default:
                    Vector3 s = effect.transform.localScale;
                    // Mirrors the effect toward its target: a target left of or level with the
                    // origin gives x scale 1, one to the right gives -1.
                    s.x = Targets[i].transform.position.x <= EffectCreatePos.position.x ? 1 : -1;
                    effect.transform.localScale = s;
                    break;
            }

            // Cloned per effect so each tween gets its own position and only the last one gets the
            // completion keys.
            var hash = (Hashtable)baseHash.Clone();
            hash.Add("position", Targets[i].transform.position);
            // Only the last target's tween carries the completion, and gotoComplete false sends
            // none.
            if(i == Targets.Length - 1 && gotoComplete)
            {
                // iTween sends the "EffectComplete" message to this GameObject when that tween
                // ends.
                hash.Add("onCompleteTarget", gameObject);
                hash.Add("onComplete", "EffectComplete");
            }
            iTween.MoveTo(effect, hash);
            Effects.Add(effect);
        }
    }
    /// <summary>
    /// The aura is parented to EffectCreatePos so it follows the weapon, and its x scale takes the
    /// sign of this stand's world scale.
    /// </summary>
    void AuraWeapon(ActData.EffectType type, bool addEffect)
    {
        GameObject effect = Instantiate(BattleController.Instance.EffectPrefab[(int)type],
            EffectCreatePos.position,
            BattleController.Instance.EffectPrefab[(int)type].transform.rotation,
            EffectCreatePos);
        Vector3 s = effect.transform.localScale;
        s.x = 0 <= transform.lossyScale.x ? 1 : -1;
        effect.transform.localScale = s;
        if (addEffect)
        {
            Effects.Add(effect);
        }
        else
        {
            // The destroy action is handed to CoroutineUtil.WaitInOrder together with two waits:
            // first on the Weapon object becoming active, then on it becoming inactive.
            StartCoroutine(CoroutineUtil.WaitInOrder(() => Destroy(effect),
                CoroutineUtil.WaitUntil(() => Weapon.gameObject.activeSelf, null),
                CoroutineUtil.WaitUntil(() => !Weapon.gameObject.activeSelf, null)));
        }
    }
    /// <summary>
    /// Fires count arrows from EffectPrefab[1] upward, 0.07s apart. The last arrow's completion
    /// calls SagittariusFall.
    /// </summary>
    IEnumerator SagittariusShot(int count)
    {
        var baseHash = iTween.Hash(new object[] {
            "time", 0.3f / Mathf.Max(1, Act.AnimeSpeed),
            "easeType", iTween.EaseType.linear,
        });
        for (int i = 0; i < count; i++)
        {
            GameObject effect = Instantiate(BattleController.Instance.EffectPrefab[1],
                EffectCreatePos.position,
                Quaternion.Euler(0f, 0f, 0f),
                BattleController.Instance.EffectParent);
            var hash = (Hashtable)baseHash.Clone();
            // Aims 200 pixels above the top of the screen, within 50 pixels either side of its
            // horizontal centre.
            Vector3 pos = new Vector3(Screen.width / 2f + UnityEngine.Random.Range(-50f, 50f), Screen.height + 200);
            effect.transform.eulerAngles = new Vector3(0f, 0f, VectorUtil.Angle(EffectCreatePos.position, pos));
            hash.Add("position", pos);
            if (i == count - 1)
            {
                hash.Add("onCompleteTarget", gameObject);
                hash.Add("onComplete", "SagittariusFall");
            }
            iTween.MoveTo(effect, hash);
            // The upward arrows are kept so that EffectComplete destroys them.
            Effects.Add(effect);
            yield return new WaitForSeconds(0.07f);
        }
    }
    /// <summary>
    /// Sagittarius drops 4 Bow effects on each target and BillionDollar drops 12 of its own prefab.
    /// Any other effect returns without reaching EffectComplete.
    /// </summary>
    void SagittariusFall()
    {
        ActData.EffectType type;
        int count;
        switch (Act.EffectId)
        {
            case ActData.EffectType.Sagittarius:
                type = ActData.EffectType.Bow;
                count = 4;
                break;
            case ActData.EffectType.BillionDollar:
                type = ActData.EffectType.BillionDollar;
                count = 12;
                break;
            default:
                return;
        }
        for (int j = 0; j < Targets.Length; j++)
        {
            // One coroutine per target; only the last target's is flagged to send the completion.
            StartCoroutine(SagittariusFall(Targets[j], count, type, j == Targets.Length - 1));
        }
    }
    /// <summary>
    /// Each piece starts 200 pixels above the screen over the target and lands at the target's
    /// height within 50 pixels of its x.
    /// </summary>
    IEnumerator SagittariusFall(Stand target, int count, ActData.EffectType effectType, bool isLast)
    {
        float time = 0.3f / Mathf.Max(1, Act.AnimeSpeed);
        var baseHash = iTween.Hash(new object[] {
            "time", time,
            "easeType", iTween.EaseType.linear,
        });
        Vector3 createPos = new Vector3(target.transform.position.x, Screen.height + 200);
        for (int i = 0; i < count; i++)
        {
            GameObject effect = Instantiate(BattleController.Instance.EffectPrefab[(int)effectType],
                createPos,
                Quaternion.Euler(0f, 0f, 180f),
                BattleController.Instance.EffectParent);
            var hash = (Hashtable)baseHash.Clone();
            Vector3 pos = new Vector3(target.transform.position.x + UnityEngine.Random.Range(-50f, 50f), target.transform.position.y);
            effect.transform.eulerAngles = new Vector3(0f, 0f, VectorUtil.Angle(createPos, pos));
            hash.Add("position", pos);
            if (i == count - 1 && isLast)
            {
                hash.Add("onCompleteTarget", gameObject);
                hash.Add("onComplete", "EffectComplete");
            }
            iTween.MoveTo(effect, hash);
            // Falling pieces are not tracked in Effects; each is destroyed on a timer instead,
            // after 1.0s at speed 1 (0.3 + 0.7).
            Destroy(effect, time + 0.7f);
            yield return new WaitForSeconds(0.07f);
        }
    }
    void Jump()
    {
        // Resets the animator to Default and disables it, so iTween alone moves the transform
        // during the jump.
        Anime.Play("Default");
        Anime.enabled = false;
        Vector3 pos = new Vector3(transform.position.x, Screen.height + 200);
        // After 0.5s the stand rises for 0.25s to 200 pixels above the screen, then JumpFall runs.
        iTween.MoveTo(gameObject,
            iTween.Hash("position", pos,
                        "time", 0.25f,
                        "delay", 0.5f,
                        "easeType", iTween.EaseType.linear,
                        "onCompleteTarget", gameObject,
                        "onComplete", "JumpFall"));
    }
    void JumpFall()
    {
        // Stops any leftover tween so it cannot fight the new MoveTo.
        if (0 < iTween.Count(gameObject))
        {
            iTween.Stop(gameObject);
        }
        // Lands at a quarter of the screen width, at the height of EffectParent.
        Vector3 pos = new Vector3(Screen.width / 4f, BattleController.Instance.EffectParent.position.y);
        iTween.MoveTo(gameObject,
            iTween.Hash("position", pos,
                        "time", 0.25f,
                        "delay", 0.5f,
                        "easeType", iTween.EaseType.linear,
                        "onCompleteTarget", gameObject,
                        "onComplete", "Landing"));
    }
    void Landing()
    {
        if (0 < iTween.Count(gameObject))
        {
            iTween.Stop(gameObject);
        }
        // The main effect is launched on impact, and then the stand walks back to its container's
        // position.
        ActAnime();
        Vector3 pos = transform.parent.position;
        iTween.MoveTo(gameObject,
            iTween.Hash("position", pos,
                        "time", 0.5f,
                        "delay", 0.5f,
                        "easeType", iTween.EaseType.linear,
                        "onCompleteTarget", gameObject,
                        "onComplete", "TweenAnimeComplete"));
    }
    void TweenAnimeComplete()
    {
        // Hands the transform back to the animator once the return tween ends.
        Anime.enabled = true;
    }

    /// <summary>
    /// Ends the act: resets the animation speed and gives every target a hit effect and a "Damage"
    /// trigger.
    /// </summary>
    public void EffectComplete()
    {
        Anime.speed = 1;
        foreach (Stand stand in Targets)
        {
            switch (Act.EffectId)
            {
                // With no effect, the hit effect depends on weapon mastery; effect ids with no
                // case here spawn no hit effect.
                case ActData.EffectType.None:
                    TargetEffect(stand, Act.Mastery, false);
                    break;
                case ActData.EffectType.Aura_Thunder:
                case ActData.EffectType.Aura_Fire:
                    TargetEffect(stand, Act.EffectId, false);
                    break;
                case ActData.EffectType.FireArrow:
                    TargetEffect(stand, ActData.EffectType.Aura_Fire, false);
                    break;
                // Hearts break with the "Brake" trigger and are destroyed 1s later. Clearing the
                // list here keeps the loop below from destroying them at once and leaves the heart
                // work to the first target.
                case ActData.EffectType.Heart:
                    foreach (GameObject effect in Effects)
                    {
                        var animator = effect.GetComponent<Animator>();
                        animator.SetTrigger("Brake");
                        StartCoroutine(CoroutineUtil.WaitForSeconds(1, () => Destroy(effect)));
                    }
                    Effects.Clear();
                    break;
            }
            stand.Anime.SetTrigger("Damage");
        }
        foreach (GameObject effect in Effects)
        {
            Destroy(effect);
        }
        Effects.Clear();
        // The callback runs before Targets is cleared.
        InvokeComplete();
        Targets = null;
    }
    /// <summary>
    /// Places a hit effect on the target under its HitEffectParent, mirrored by the sign of the
    /// target's world scale; effects that are not kept last 0.5s.
    /// </summary>
    void TargetEffect(Stand target, ActData.EffectType effectId, bool addEffect)
    {
        GameObject effect = Instantiate(BattleController.Instance.EffectPrefab[(int)effectId],
            target.transform.position,
            BattleController.Instance.EffectPrefab[(int)effectId].transform.rotation,
            target.HitEffectParent);
        Vector3 s = effect.transform.localScale;
        s.x = 0 <= target.transform.lossyScale.x ? 1 : -1;
        effect.transform.localScale = s;
        if (addEffect)
        {
            Effects.Add(effect);
        }
        else
        {
            Destroy(effect, 0.5f);
        }
    }
    /// <summary>
    /// Enemy and MartialArts use WeaponHitEffectPrefab[0], Sword and Ax use [1] turned to 135
    /// degrees on z, and Spear and Dagger use [2]. Bow and any other mastery spawn nothing.
    /// </summary>
    void TargetEffect(Stand target, ConstValue.MasteryType mastery, bool addEffect)
    {
        GameObject effectPrefab;
        Vector3 scale;
        float? rot = null;
        switch (mastery)
        {
            case ConstValue.MasteryType.Enemy:
            case ConstValue.MasteryType.MartialArts:
                effectPrefab = BattleController.Instance.WeaponHitEffectPrefab[0];
                scale = Vector3.zero;
                break;
            case ConstValue.MasteryType.Sword:
            case ConstValue.MasteryType.Ax:
                effectPrefab = BattleController.Instance.WeaponHitEffectPrefab[1];
                scale = Vector3.one;
                rot = 135;
                break;
            case ConstValue.MasteryType.Spear:
            case ConstValue.MasteryType.Dagger:
                effectPrefab = BattleController.Instance.WeaponHitEffectPrefab[2];
                scale = Vector3.zero;
                break;
            default:
                return;
        }
        var effect = Instantiate(effectPrefab,
            target.transform.position,
            effectPrefab.transform.rotation,
            target.HitEffectParent);
        effect.transform.localScale = scale;
        if (rot.HasValue)
        {
            Vector3 r = effect.transform.localRotation.eulerAngles;
            r.z = rot.Value;
            effect.transform.localRotation = Quaternion.Euler(r);
        }
        if (addEffect)
        {
            Effects.Add(effect);
        }
        else
        {
            Destroy(effect, 0.5f);
        }
    }
    public void Dead(bool IsAnime)
    {
        // Stops the image from receiving UI raycasts.
        _Image.raycastTarget = false;
        if (IsAnime)
        {
            // Picks "DownEnemy" when Down has no sprite, otherwise "DownAlly".
            Anime.SetTrigger($"Down{(Down.sprite == null ? "Enemy" : "Ally")}");
        }
        else
        {
            // Without animation an enemy is hidden outright, while an ally jumps straight to the
            // Downed state.
            if (Down.sprite == null)
            {
                Anime.enabled = false;
                _Image.enabled = false;
                Down.enabled = false;
            }
            else
            {
                Anime.Play("Downed");
            }
        }
    }
    /// <summary>
    /// Shares OnComplete with the act flow, so a later InvokeComplete finishes the conceive.
    /// </summary>
    public void Conceive(System.Action onComplete)
    {
        OnComplete = onComplete;
        Anime.SetTrigger("Conceive");
        SoundManager.Instance.PlaySE(SE._5_Conceive, false, 0f, false);
    }
    /// <summary>
    /// Calls the callback, then clears it, so a callback has to be set again before each call.
    /// </summary>
    public void InvokeComplete()
    {
        OnComplete();
        OnComplete = null;
    }
    public void SetDown(Sprite down)
    {
        Down.sprite = down;
    }
    /// <summary>
    /// Sword and Ax give "Swing", Bow gives "Bow" and every other mastery gives "Thrust";
    /// ChangeActAnime uses the result as a trigger or a trigger suffix.
    /// </summary>
    string GetAttackPattern(ConstValue.MasteryType type)
    {
        switch (type)
        {
            case ConstValue.MasteryType.Sword:
            case ConstValue.MasteryType.Ax:
                return ActData.AnimeType.Swing.ToString();
            case ConstValue.MasteryType.Bow:
                return "Bow";
            default:
                return "Thrust";
        }
    }
    /// <summary>
    /// Re-enables the weapon sprite at each act, which undoes the Throw_Ax hide.
    /// </summary>
    void SetImage()
    {
        Weapon.enabled = true;
        switch (Act.ImageId)
        {
            case ActData.ImageType.Kick:
                Weapon.sprite = BattleController.Instance.EffectSprites[(int)Act.ImageId];
                break;
            case ActData.ImageType.Weapon:
                if (Act.Mastery == ConstValue.MasteryType.Enemy)
                {
                    Weapon.enabled = false;
                }
                else
                {
                    // Mastery value 1 maps to WeaponSprites[0]. ImageTypes with no case keep the
                    // previous sprite.
                    Weapon.sprite = BattleController.Instance.WeaponSprites[(int)Act.Mastery - 1];
                }
                break;
        }
    }
    /// <summary>
    /// Undoes ChangeActAnime's reparenting, using the parent and sibling index recorded in Awake.
    /// </summary>
    public void ReturnFocus()
    {
        transform.parent.SetParent(Parent);
        transform.parent.SetSiblingIndex(SiblingIndex);
    }
}
