/*
 * Mocks the user service: Get hands its callbacks to Call<User> and GetList hands them to
 * CallList<User>, and neither reads the requested guids.
 */
using System;
using Sollevik;

namespace Sollevik
{
    public class UserMockService : MockService, IUserService
    {
        public UserMockService()
        {
        }

        public void Get(string guid, Action<User> onSuccess, Action<Error> onError)
        {
            Logger.Buzz();
            Call<User>(onSuccess, onError);
        }

        public void GetList(string[] guids, Action<ModelList<User>> onSuccess, Action<Error> onError)
        {
            Logger.Buzz();
            CallList<User>(onSuccess, onError);
        }
    }
}
