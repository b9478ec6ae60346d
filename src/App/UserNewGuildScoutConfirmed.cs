using App.Model;

namespace App
{
    /// <summary>
    /// The latest guild scout the user received and whether it has been looked at. Without a
    /// scout there is nothing to confirm.
    /// </summary>
    public class UserNewGuildScoutConfirmed
    {
        private NewGuildScout scout;
        private bool isConfirmed;

        /// <summary>
        /// A scout from another guild than the one held needs confirming again.
        /// </summary>
        public void Set(NewGuildScout newScout)
        {
            if (newScout == null || scout == null || scout.id != newScout.id)
            {
                isConfirmed = false;
            }
            scout = newScout;
        }

        public bool IsConfirmed()
        {
            return scout == null || isConfirmed;
        }

        public void SetConfirmed()
        {
            isConfirmed = true;
        }

        public string GetGuildName()
        {
            return scout != null ? scout.name : string.Empty;
        }
    }
}
