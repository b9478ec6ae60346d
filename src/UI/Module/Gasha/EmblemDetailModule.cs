/*
 * Declares an empty ModuleBase subclass with no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model;

namespace UI.Module.Gasha
{
  public class EmblemDetailModule : ModuleBase
  {

  }

}
