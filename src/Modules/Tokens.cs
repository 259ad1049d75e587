/*
 * Registers the character's display text with the game's language system: name, description,
 * subtitle, lore, end-of-run outros, skin names, keyword tooltips, the name and description of
 * each skill variant, and the achievement texts. The single static method AddTokens builds each
 * string and hands it to LanguageAPI.Add under a key, which for most entries is one shared prefix
 * plus a suffix. Several descriptions are built from shared local strings, so a base skill and its
 * Super or scepter variant repeat the same wording. A few numbers are read from other static
 * members and written into the text.
 */
using R2API;
using RoR2;
using RoR2.UI;
using System;
using TMPro;

namespace ShadowTheHedgehog.Modules
{
    /// <summary>
    /// Stateless holder for the one registration routine below; it keeps no fields, so all of its
    /// work happens inside AddTokens.
    /// </summary>
    internal static class Tokens
    {
        /// <summary>
        /// Strings are built with concatenation and interpolation at the moment this runs, so
        /// values such as StaticValues.chaosBlastTickInterval and
        /// ShadowChaosBlastAchievement.countRequired are copied into the text as it stands then. A
        /// later change to those values does not update the strings already registered.
        /// </summary>
        internal static void AddTokens()
        {
			#region Character
			// Every character and skill key below is this prefix plus a suffix; for example "NAME"
			// becomes the prefix followed by NAME. Changing the prefix renames all of those keys
			// at once, and any lookup still using the old spelling will no longer match. The
			// achievement keys at the end are written out in full and do not use it.
			string prefix = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_";

            // The opening sentence is followed by a TextMeshPro color tag that tints the tip lines
            // after it. Each "< ! >" tip ends with two Environment.NewLine breaks, which leaves a
            // blank line between tips. The percentages quoted here are literal text, not read from
            // any value, so a gameplay change means editing them by hand.
            string desc = "Shadow is the Ultimate Life Form: a fast, aggressive fighter who trades Sonic's safety for raw power, fueled by his Boost meter." +
				"<color=#CCD3E0>" + Environment.NewLine + Environment.NewLine +
				"< ! > Your Boost meter recharges at half Sonic's speed on its own. Killing enemies refills 10% of it, each hit of your skills adds 1%, and taking damage refills half the % of health lost, keeping Chaos Control and Chaos Mode ready." + Environment.NewLine + Environment.NewLine +
				"< ! > Melee is your main source of damage. Target distant enemies to close the gap with the Homing Attack." + Environment.NewLine + Environment.NewLine +
				"< ! > Chaos Spear can be held to charge stronger volleys, but each level spends a charge. Save the full charge for when it counts." + Environment.NewLine + Environment.NewLine +
				"< ! > Boost to outrun anything on the ground. In the air it becomes Chaos Control: a teleport." + Environment.NewLine + Environment.NewLine +
				"< ! > Tap Chaos Mode to power up while your meter drains. Hold it for Chaos Blast: an invincible explosion that spends your whole meter." + Environment.NewLine + Environment.NewLine;

			// Held in locals and registered further down under the OUTRO_FLAVOR and OUTRO_FAILURE
			// keys.
			string outro = "..and so he left, waiting for another mission.";
			string outroFailure = "..and so he vanished, happy to finally meet an old friend.";

			// Registers the three basic identity tokens under the shared prefix. DESCRIPTION
			// reuses the string built above.
			LanguageAPI.Add(prefix + "NAME", "Shadow");
            LanguageAPI.Add(prefix + "DESCRIPTION", desc);
            LanguageAPI.Add(prefix + "SUBTITLE", "The Ultimate Life Form");
			// The lore entry is one long string joined with +, using "\n" for its line breaks
			// rather than Environment.NewLine. The <style=...> tags name styles from the game's
			// rich-text style sheet, and each opening tag is closed by a matching </style>.
			LanguageAPI.Add(prefix + "LORE",
				"<style=cMono>G.U.N. INTERNAL ARCHIVE\n" +
				"Document: Firsthand Witness Interview\n" +
				"Subject: G.U.N. Agent </style><style=cIsHealth>[REDACTED]</style><style=cMono>\n" +
				"File: Westopolis Invasion Report\n" +
				"Date: 04/21/2005</style>\n\n" +

				"<style=cMono>- LOG START -</style>\n\n" +

				"\"It began in the Festival, the Fire in the Sky Festival.\n\n" +
				"The night started like any other night with one of those comets that only show up 'once in five thousand years' or whatever, the type of deal that happens every month.\n\n" +
				"People were excited to watch the comet, kids playing around, parents ready with telescopes, local News interviewing anyone willing to talk, while I don't care about astronomical events, I do love seeing the community join together in unison like that.\n\n" +
				"But then... Oh God..\"\n\n" +

				"<style=cIsHealth>- [ REDACTED ]</style>\n\n" +

				"\"The sky went red, it felt as if the entire city was shaking, I saw the concrete under me tear apart as if it were made of paper, there was so much screaming it..\n\n" +
				"Then the creatures showed up, black bodies, crimson limbs, some vaguely humanoid, some looked like bats, some barely taller than a human, but there were those bigger than the tanks we had.\n\n" +
				"All of the ones I saw shared one thing in common.\n\n" +
				"<style=cDeath>Cold dead eyes.</style>\n\n" +
				"The same feeling you get when you look at an insect from way too close, just shells with no discernible emotions, moving on pure instinct.\n\n" +
				"They were bloodthirsty, I remember cars being tossed around, it all happe-\"\n\n" +
				"<style=cIsHealth>- [ REDACTED ]</style>\n\n" +
				"\"Yes, those things were smart, they had guns, weapons, they looked and acted feral but the invasion also felt calc-\"\n\n" +
				"<style=cIsHealth>- [ REDACTED ]</style>\n\n" +
				"\"I ended up with half my body buried under debris and a <style=cMono>#######</style> school bus. One of those things, the biggest I'd seen, threw it at my platoon like it was nothing. I was the lucky one, a few meters behind everyone else. I lay on my back, both legs and one arm pinned, staring up at the dark red sky.\n\n" +
				"That's when HE showed up, he looked like <style=cIsHealth>[REDACTED]</style> but I knew it wasn't him, GUN gave us special briefings about it, so no one would confuse them like last time.\n\n" +
				"Before I could say anything, even scream, time stopped working. <style=cIsUtility>Glass shards stopped falling. Fire stopped screaming. Guns stopped shooting. Air stopped before it could reach my lungs.</style> Everything stopped around me. Everything but him. He walked slowly out of my view, and after a few seconds, time started again.\n\n" +
				"The massive <style=cMono>######</style> that tossed the bus toward me was gone, I couldn't even hear what happened to it.\n\n" +
				"I was alone, gave up right there, I'd be happy for my last memory to be looking up at the stars, even with the sky looking like that.\n\n" +
				"But he came back for some reason, he saw me, and we stared at each other, he looked just like them too.. black body, red limbs.. but those crimson eyes... so unlike the other creatures, they were full of life.\n\n" +
				"I don't know what went through his mind at the moment, he looked confused on what to do looking at me in that state, then with his left hand, he flipped the entire bus off of me, made it stand on its wheels again, with one single hand. One hand. Barely made an effort. What was supposed to be my grave turned into a night I'll never forget.\n\n" +
				"He saved my life. And before I could thank him, he disappeared in the blink of an eye.\"\n\n" +

				"<style=cMono>- LOG END -</style>");
			LanguageAPI.Add(prefix + "OUTRO_FLAVOR", outro);
			LanguageAPI.Add(prefix + "OUTRO_FAILURE", outroFailure);

			// One name token per skin; the key suffixes are what tie these names to their skins,
			// so they must keep their exact spelling.
			LanguageAPI.Add(prefix + "DEFAULT_SKIN_NAME", "Default");
			LanguageAPI.Add(prefix + "MASTERY_SKIN_NAME", "Mephiles");
			LanguageAPI.Add(prefix + "FALSESON_SKIN_NAME", "Terios");
			LanguageAPI.Add(prefix + "SOLUS_SKIN_NAME", "Shadow Android");
			
			// Keyword tooltips pair a CKeywordName span for the heading with a cSub span for the
			// body. The nested cIsDamage and cIsUtility spans sit inside the cSub span, which is
			// closed last.
			LanguageAPI.Add(prefix + "CHAOS_MARK_KEYWORD", "<style=CKeywordName>Chaos Mark</style><style=cSub>The last hit of the combo marks the enemy, stacking up to 4 times for 4s (refreshed by each finisher). Only one enemy can be marked at a time. During <style=cIsDamage>Chaos Mode</style>, hits on the marked enemy restore extra <style=cIsUtility>Boost</style>.</style>");
			LanguageAPI.Add(prefix + "HOMING_KEYWORD", "<style=CKeywordName>Homing</style><style=cSub>Targets the enemy closest to the crosshair, indicated by the orange reticle.</style>");
			#endregion

			#region Primary
			// Primary skill tokens; the Super variant adds the SUPER_ prefix to the suffix, a
			// pattern repeated for the other skills.
			LanguageAPI.Add(prefix + "PRIMARY_MELEE_NAME", "Melee");
			// Shared between the normal and Super descriptions, so editing it changes both. Each
			// one then appends its own launch-weight sentence.
			string meleeDescription = "Melee nearby enemies dealing <style=cIsDamage>200% damage</style>. Every 5th hit deals <style=cIsDamage>600% damage</style>. Targeting an enemy in the distance will use the <style=cIsUtility>Homing Attack</style>, dealing <style=cIsDamage>600% damage</style>.";
			LanguageAPI.Add(prefix + "PRIMARY_MELEE_DESCRIPTION", meleeDescription + " This move can <style=cIsUtility>launch</style> lightweight enemies.");
			// HedgehogUtils.Helpers.SuperFormText is applied only to the words that differ in the
			// Super form, here the name, the weight class and the projectile line.
			LanguageAPI.Add(prefix + "SUPER_PRIMARY_MELEE_NAME", HedgehogUtils.Helpers.SuperFormText("Super Melee"));
			LanguageAPI.Add(prefix + "SUPER_PRIMARY_MELEE_DESCRIPTION", meleeDescription + " This move can <style=cIsUtility>launch</style> " + HedgehogUtils.Helpers.SuperFormText("mediumweight") + " enemies.\n" + HedgehogUtils.Helpers.SuperFormText("Every close range attack fires a projectile dealing 50% of the attack's damage."));
			#endregion

			#region Secondary
			// Secondary skill tokens. The damage figures for each charge level are literal text,
			// in the same way as the rest of the file.
			LanguageAPI.Add(prefix + "SECONDARY_SHADOW_BOOM_NAME", "Chaos Spear");
			LanguageAPI.Add(prefix + "SECONDARY_SHADOW_BOOM_DESCRIPTION",
				"<style=cIsDamage>Stunning</style>. Hold to charge, spending a charge per level. " +
				"<style=cIsUtility>Lv1</style>: 1 spear for <style=cIsDamage>300% damage</style>. " +
				"<style=cIsUtility>Lv2</style>: 3 <style=cIsUtility>piercing</style> spears for <style=cIsDamage>200% damage</style> each. " +
				"<style=cIsUtility>Lv3</style>: 5 large piercing spears for <style=cIsDamage>250% damage</style> each. " +
				"Hit enemies lose <style=cIsDamage>5 armor</style>.");
			// The Super description is short and only lists its differences. Its interpolated
			// string embeds three SuperFormText results in one sentence.
			LanguageAPI.Add(prefix + "SUPER_SECONDARY_SHADOW_BOOM_NAME", HedgehogUtils.Helpers.SuperFormText("Super Chaos Spear"));
			LanguageAPI.Add(prefix + "SUPER_SECONDARY_SHADOW_BOOM_DESCRIPTION",
				"<style=cIsDamage>Stunning</style>. Charging starts at <style=cIsUtility>Lv2</style>." +
				$" Throws {HedgehogUtils.Helpers.SuperFormText("twice as many")} spears, {HedgehogUtils.Helpers.SuperFormText("50% bigger")}, that {HedgehogUtils.Helpers.SuperFormText("chase enemies")}."
				);

            // The Locked and Loaded name is registered here and its description further down. The
            // Uninhibited special's name and description sit between the two, inside this region.
            LanguageAPI.Add(prefix + "SECONDARY_LOCKED_AND_LOADED_NAME", "Locked and Loaded");
            LanguageAPI.Add(prefix + "SPECIAL_UNINHIBITED_NAME", "Uninhibited");
			// The Uninhibited text is made of several $-prefixed pieces joined with +. The
			// durations and percentages in it are literal.
			LanguageAPI.Add(prefix + "SPECIAL_UNINHIBITED_DESCRIPTION",
				$"Tap to enter <style=cIsDamage>Chaos Mode</style>. After keeping Chaos Mode up for " +
				$"18 seconds, hold to <style=cIsDamage>remove the Inhibitor Rings</style> (invulnerable): everything from Chaos Mode, plus " +
				$"<style=cIsDamage>+50% damage</style>, <style=cIsDamage>attack speed</style>, " +
				$"<style=cIsUtility>movement speed</style> and <style=cIsUtility>homing range</style>, " +
				$"with free Boost. Burns <style=cIsHealth>max health</style> instead, faster and faster: " +
				$"hits and kills win some back. Hold again to put the rings back on. " +
				$"At <style=cIsHealth>60% max health lost</style> Shadow is forced out and left <style=cIsHealth>defenceless</style> for a moment.");

			// The description lists five guns. The five GUN_ keys that follow register a short
			// name for each of them.
			LanguageAPI.Add(prefix + "SECONDARY_LOCKED_AND_LOADED_DESCRIPTION", "Pull out a <style=cIsUtility>random gun</style> (the icon shows which one is next). Press again to <style=cIsDamage>shoot</style>. When the magazine is empty Shadow throws the gun away and the cooldown starts. " +
				"<style=cIsUtility>Pistol</style>: hits raise crit chance. " +
				"<style=cIsUtility>Shotgun</style>: pellets that hit raise attack speed. " +
				"<style=cIsUtility>Assault Rifle</style>: bullets shred armor. " +
				"<style=cIsUtility>Bazooka</style>: the blast grows with every enemy caught. " +
				"<style=cIsUtility>Sniper</style>: pierces and reveals <style=cIsDamage>weak points</style> (guaranteed crit).");
			LanguageAPI.Add(prefix + "GUN_PISTOL", "Pistol");
			LanguageAPI.Add(prefix + "GUN_SHOTGUN", "Shotgun");
			LanguageAPI.Add(prefix + "GUN_ASSAULT_RIFLE", "Assault Rifle");
			LanguageAPI.Add(prefix + "GUN_BAZOOKA", "Bazooka");
			LanguageAPI.Add(prefix + "GUN_SNIPER", "Sniper");

			// Parry tokens. The Follow Up skill that Parry swaps in has its own name and
			// description keys, and also a Super version.
			LanguageAPI.Add(prefix + "SECONDARY_PARRY_NAME", "Parry");
			// Shared parry effect text, inserted into both the normal description here and the
			// Perfect Parry description below.
			string parryDesc = "Getting hit in this stance will <style=cIsHealing>negate all damage</style>, give +25% <style=cIsDamage>attack speed</style> and <style=cIsUtility>movement speed</style>, and <style=cIsUtility>reduce</style> all other skill cooldowns by <style=cIsUtility>3s.</style>";
			LanguageAPI.Add(prefix + "SECONDARY_PARRY_DESCRIPTION", $"Press or hold to enter the <style=cIsUtility>parry stance</style> for a brief period of time. {parryDesc} It will also temporarily <style=cIsUtility>replace this skill</style> with \"<style=cIsUtility>Follow Up</style>\", a wide <style=cIsUtility>launching</style> kick attack.");
			LanguageAPI.Add(prefix + "SECONDARY_PARRY_FOLLOW_UP_NAME", "Follow Up");
			LanguageAPI.Add(prefix + "SECONDARY_PARRY_FOLLOW_UP_DESCRIPTION", "Perform a wide kick dealing <style=cIsDamage>700%</style> and <style=cIsUtility>launching</style> mediumweight hit enemies.");
			LanguageAPI.Add(prefix + "SUPER_SECONDARY_PARRY_FOLLOW_UP_NAME", HedgehogUtils.Helpers.SuperFormText("Super Follow Up"));
			LanguageAPI.Add(prefix + "SUPER_SECONDARY_PARRY_FOLLOW_UP_DESCRIPTION", $"Perform a wide kick dealing <style=cIsDamage>700%</style> and <style=cIsUtility>launching</style> {HedgehogUtils.Helpers.SuperFormText("heavyweight")} hit enemies.");

			// Held in one local so that the name mentioned inside the Perfect Parry description
			// and the registered IDW Attack name token are always the same text.
			string IDWAttackName = "IDW Attack";
			LanguageAPI.Add(prefix + "SUPER_SECONDARY_PARRY_NAME", HedgehogUtils.Helpers.SuperFormText("Perfect Parry"));
			// Built from a plain prefix, a SuperFormText span for the shorter window, the shared
			// parryDesc, then one SuperFormText span that wraps an interpolated sentence
			// containing IDWAttackName.
			LanguageAPI.Add(prefix + "SUPER_SECONDARY_PARRY_DESCRIPTION", $"Enter the <style=cIsUtility>parry stance</style> for a " +
				HedgehogUtils.Helpers.SuperFormText("very brief period of time") + ". " + parryDesc + " " +
				HedgehogUtils.Helpers.SuperFormText($"It will also reduce all nearby enemies' attack speed and movement speed by 50%, reduce armor by 50, and replace this skill with \"{IDWAttackName}\" which deals damage in an area around the targeted enemy. \n\nThis can only be triggered once."));

			// If SuperFormText returns null, the ?? fallback registers an empty string instead.
			LanguageAPI.Add(prefix + "SUPER_SECONDARY_IDW_ATTACK_NAME", HedgehogUtils.Helpers.SuperFormText(IDWAttackName) ?? "");
			LanguageAPI.Add(prefix + "SUPER_SECONDARY_IDW_ATTACK_DESCRIPTION", $"<style=cIsUtility>Homing</style>. With an incredible display of speed, repeatedly deal <style=cIsDamage>800% damage</style> in a large area around the targeted enemy. \n\n{HedgehogUtils.Helpers.SuperFormText("This can only be triggered once")}");
            #endregion

			#region Utility
			LanguageAPI.Add(prefix + "UTILITY_BOOST_NAME", "Boost");
			// Built in two steps with +=: the ground and dash behaviour first, then the airborne
			// Chaos Control sentence. The finished string is reused as the start of the scepter
			// description.
			string utilityDesc = "Spend boost meter to <style=cIsUtility>move 35% faster</style> than normal. If <style=cIsDamage>health</style> is <style=cIsDamage>near full</style>, <style=cIsUtility>move 65% faster</style> instead. If airborne, do a short <style=cIsUtility>mid-air dash</style>.";
            utilityDesc += " In the air, perform <style=cIsUtility>Chaos Control</style>: spend <style=cIsUtility>50%</style> of the base meter to teleport (extra Boost charges mean more teleports) and become <style=cIsUtility>invincible</style>. Enemies that hit you during it are <style=cIsDamage>frozen in time</style>.";
            LanguageAPI.Add(prefix + "UTILITY_BOOST_DESCRIPTION", utilityDesc);

			LanguageAPI.Add(prefix + "SCEPTER_UTILITY_BOOST_NAME", "Thunderous Boost");
			// HedgehogUtils.Helpers.ScepterDescription wraps the scepter-only sentence. The result
			// is appended to both the normal and the Super boost descriptions to form their
			// scepter versions.
			string scepterUtilityDesc = HedgehogUtils.Helpers.ScepterDescription("Run into enemies to deal 900% damage and launch them. Damage increases based on your movement speed.");
			LanguageAPI.Add(prefix + "SCEPTER_UTILITY_BOOST_DESCRIPTION", utilityDesc + scepterUtilityDesc);

			LanguageAPI.Add(prefix + "SUPER_UTILITY_BOOST_NAME", HedgehogUtils.Helpers.SuperFormText("Super Boost"));
			// Also built in two steps. It is reused unchanged as the start of the Super scepter
			// description, so editing it changes two tokens.
			string superUtilityDesc = $"<style=cIsUtility>Move " + HedgehogUtils.Helpers.SuperFormText("100") + "% faster</style> than normal.";
			superUtilityDesc += " Every press starts with a " + HedgehogUtils.Helpers.SuperFormText("free Chaos Control") + " blink forward (on the ground, in the air or flying), with no limit. Hold to keep boosting.";
			LanguageAPI.Add(prefix + "SUPER_UTILITY_BOOST_DESCRIPTION", superUtilityDesc);

			LanguageAPI.Add(prefix + "SUPER_SCEPTER_UTILITY_BOOST_NAME", HedgehogUtils.Helpers.SuperFormText("Super Thunderous Boost"));
			LanguageAPI.Add(prefix + "SUPER_SCEPTER_UTILITY_BOOST_DESCRIPTION", superUtilityDesc + scepterUtilityDesc);
			#endregion

			#region Special
			LanguageAPI.Add(prefix + "SPECIAL_GRAND_SLAM_NAME", "Chaos Blast");
			// The tick interval is read from StaticValues.chaosBlastTickInterval rather than
			// written as a literal, so this text follows that value as of when AddTokens runs.
			LanguageAPI.Add(prefix + "SPECIAL_GRAND_SLAM_DESCRIPTION",
				$"<style=cIsUtility>Tap</style>: <style=cIsDamage>Chaos Mode</style>. <style=cIsUtility>Cleanse</style> debuffs and gain <style=cIsDamage>several buffs</style> while your <style=cIsUtility>Boost meter drains</style>.\n" +
				$"<style=cIsUtility>Hold</style>: <style=cIsDamage>Chaos Blast</style>. Become <style=cIsUtility>invincible</style> and unleash an explosion dealing <style=cIsDamage>200% damage</style> every {StaticValues.chaosBlastTickInterval}s. Spends the whole meter: the fuller it is, the bigger and stronger the blast.");

			// The Super version of this special is named Chaos Control. The name is also used in
			// the boost text above, but this one is registered under its own key.
			LanguageAPI.Add(prefix + "SUPER_SPECIAL_GRAND_SLAM_NAME", HedgehogUtils.Helpers.SuperFormText("Chaos Control"));
			LanguageAPI.Add(prefix + "SUPER_SPECIAL_GRAND_SLAM_DESCRIPTION", "<style=cIsUtility>Stop time</style> for every enemy within <style=cIsUtility>40m</style> for <style=cIsUtility>5s</style>. " +
				$"<style=cIsUtility>Hold</style> for {HedgehogUtils.Helpers.SuperFormText("Super Chaos Blast")}: a Chaos Blast <style=cIsDamage>2x bigger</style> dealing <style=cIsDamage>2x damage</style>, without using the Boost meter.");

			// Achievement keys are written out in full instead of using the shared prefix. Each
			// achievement has a _NAME and a _DESCRIPTION entry, and the part before those suffixes
			// must match exactly.
			LanguageAPI.Add("ACHIEVEMENT_GALDERIOSHADOWMASTERYUNLOCKABLE_NAME", "Shadow: Mastery");
            LanguageAPI.Add("ACHIEVEMENT_GALDERIOSHADOWMASTERYUNLOCKABLE_DESCRIPTION", "As Shadow, beat the game or obliterate on Monsoon.");
			LanguageAPI.Add("ACHIEVEMENT_GALDERIOSHADOWUNINHIBITEDUNLOCKABLE_NAME", "Shadow: Ultimate Life Form");
            LanguageAPI.Add("ACHIEVEMENT_GALDERIOSHADOWUNINHIBITEDUNLOCKABLE_DESCRIPTION", "As Shadow, keep a single Chaos Mode going for 20 seconds.");
			LanguageAPI.Add("ACHIEVEMENT_GALDERIOSHADOWFALSESONSKINUNLOCKABLE_NAME", "Shadow: Prodigal Son");
			LanguageAPI.Add("ACHIEVEMENT_GALDERIOSHADOWFALSESONSKINUNLOCKABLE_DESCRIPTION", "As Shadow, defeat the False Son.");
			LanguageAPI.Add("ACHIEVEMENT_GALDERIOSHADOWSOLUSSKINUNLOCKABLE_NAME", "Shadow: System Purge");
			LanguageAPI.Add("ACHIEVEMENT_GALDERIOSHADOWSOLUSSKINUNLOCKABLE_DESCRIPTION", "As Shadow, defeat the Solus Heart.");
			LanguageAPI.Add("ACHIEVEMENT_GALDERIOSHADOWPARRYUNLOCKABLE_NAME", "Shadow: Death To All Who Oppose Me!");
            // ShadowChaosBlastAchievement.countRequired is interpolated into the text, so the
            // number shown tracks that field's value at registration.
            LanguageAPI.Add("ACHIEVEMENT_GALDERIOSHADOWPARRYUNLOCKABLE_DESCRIPTION", $"As Shadow, hit {Modules.Achievements.ShadowChaosBlastAchievement.countRequired} different enemies with a single Chaos Blast.");
			#endregion
		}
    }
}
