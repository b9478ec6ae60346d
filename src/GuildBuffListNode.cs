/*
 * Fills one guild buff row. UpdateNodeInner casts the list data to GuildAbility and passes it to
 * SetAbility. SetAbility looks up the master ability by ability_id and writes its name, the expiry
 * text, the description and the last nickname into the four labels.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model;

/// <summary>
/// ギルドバフの一覧ノード.
/// </summary>
public class GuildBuffListNode : ScrollListNode
{
	[SerializeField] private Text nameLabel;
	[SerializeField] private Text timeLabel;
	[SerializeField] private Text textLabel;
	[SerializeField] private Text nicknameLabel;

  /// <summary>
  /// データを適用する.
  /// </summary>
  /// <param name="data">Data.</param>
  protected override void UpdateNodeInner( object data )
  {
    // SetAbility reads the ability without a null check, so data must be a GuildAbility.
    this.SetAbility( data as GuildAbility);
  }

  /// <summary>
  /// アビリティのデータを適用する.
  /// </summary>
  /// <param name="ability">Ability.</param>
  public void SetAbility( GuildAbility ability )
  {
		Ability data = App.Data.Ability.GetByKey(ability.ability_id);

		this.nameLabel.text = data.name;
		this.timeLabel.text = ability.GetExpiryTimeLimitText();
		this.textLabel.text = data.GetReplacedDescription(1);
		this.nicknameLabel.text = ability.last_add_nickname;

  }
}
