/*
 * The server calls the app makes, all asynchronous: login, registration, token refresh,
 * subscription types, payment and subscription, prescription requests, on-duty pharmacies by town,
 * and hub connection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TelraLia.Models;

namespace TelraLia.Services
{
    public interface IEvmetiaRestService
    {
        /// <summary>
        /// Settable, so the dialog service is given to an implementation from outside.
        /// </summary>
        IUserDialogs dlg { get; set; }
        Task<List<TypeAbonnementDto>> GetTypeAbonnements();
        Task<List<OrdonnanceDto>> GetOrdonnances();
        Task ConnectToHub();
        Task DisconnectFromHub();
        Task<User> Login(LoginDto item);
        Task<User> RefreshToken();
        Task<List<Pharmacie>> GetPharmacieGarde(string ville);
        Task<bool> PostOrdonnance(OrdonnanceDto ord);
        Task<User> Register(RegisterModelDto item);
        Task<PaiementResult> PostPaiement(PaiementParamDto item);
        Task<bool> PostAbonnement(AbonnementDto item);
        Task<bool> ExtendFindOrdonnance(long id);
        Task<bool> MarkOrdonnanceAsRead(long id);
    }
}
