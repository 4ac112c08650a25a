using Firebase.Database;
using UnityEngine;

namespace view.teams
{
    public class TeamMessage : MonoBehaviour
    {
        public int timestamp;

        public virtual void SetData(DataSnapshot snapshot)
        {
            if (snapshot.HasChild("timestamp"))
            {
                timestamp = int.Parse(snapshot.Child("timestamp").Value.ToString());
            }
        }
    }
}
