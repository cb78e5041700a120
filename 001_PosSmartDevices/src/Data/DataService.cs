using System.Net.Http;
using RestClient.Client;

using PosSmartDevices;

namespace PosSmartDevices.Data
{
    public class DataService<TModel> // Префикс "Т" (псевдоним обобщённого типа) означает, что стора* (Source) т.е. данные модели - обобщены (вызываюший укажет конкретный тип)
    {
        public ApiClient<TModel,TModel> RestClient { get; set; }

        /// <summary>
        /// Each service builds its own client, which sends and receives TModel.
        /// </summary>
        public DataService()
        {
            RestClient = new RestClient.Client.ApiClient<TModel, TModel>();
        }

        /// <summary>
        /// Empty overridable hook. Nothing here calls it.
        /// </summary>
        public virtual void Initialize()
        {
        }
    }
}
