using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using JALRINIX.Common.Model.Poco;
using JALRINIX.DataService.Modules.SAP.Agreement;

namespace JALRINIX.DataService.Modules.SAP
{
    /// <summary>
    /// Client of one SAP SOAP service: the address is the web service URL of the settings plus the
    /// service name, sent with the web service user and password (HTTP basic authentication).
    /// </summary>
    public abstract class SapClient<TChannel> : IDisposable
    {
        private readonly ChannelFactory<TChannel> _factory;

        protected SapClient(EinstellungenPoco einstellungen, string serviceName)
        {
            _factory = new ChannelFactory<TChannel>(CreateBinding(einstellungen.WebserviceURL), CreateAddress(einstellungen.WebserviceURL, serviceName));
            _factory.Credentials.UserName.UserName = einstellungen.WebserviceUser;
            _factory.Credentials.UserName.Password = einstellungen.WebservicePassword;
            Channel = _factory.CreateChannel();
        }

        protected TChannel Channel { get; }

        internal static Binding CreateBinding(string url)
        {
            var https = url != null && url.StartsWith("https:", StringComparison.OrdinalIgnoreCase);
            var binding = new BasicHttpBinding(https ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.TransportCredentialOnly)
            {
                MaxReceivedMessageSize = 1048576 * 100,
                SendTimeout = TimeSpan.FromMinutes(5),
                ReceiveTimeout = TimeSpan.FromMinutes(5),
            };
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
            return binding;
        }

        /// <summary>
        /// Under Mono the HTTP channel throws the WebException (e.g. the 401 of wrong credentials) itself; WCF on
        /// .NET hands it on as the inner exception of a CommunicationException, which is where the jobs look for it
        /// (SyncOblezaJob.DoRetry, GetSAPBelegInfoCommand).
        /// </summary>
        internal static TResult Invoke<TResult>(Func<TResult> call)
        {
            try
            {
                return call();
            }
            catch (WebException ex)
            {
                throw new CommunicationException(ex.Message, ex);
            }
        }

        internal static EndpointAddress CreateAddress(string url, string serviceName)
        {
            return new EndpointAddress((url ?? "").TrimEnd('/') + "/" + serviceName);
        }

        public void Close()
        {
            try
            {
                ((IClientChannel)Channel).Close();
                _factory.Close();
            }
            catch (CommunicationException)
            {
                ((IClientChannel)Channel).Abort();
                _factory.Abort();
            }
            catch (TimeoutException)
            {
                ((IClientChannel)Channel).Abort();
                _factory.Abort();
            }
        }

        public void Dispose() => Close();
    }

    public class AgreementClient : IDisposable
    {
        private readonly Agreement_OClient _client;

        public AgreementClient(EinstellungenPoco einstellungen)
        {
            _client = new Agreement_OClient(SapClient<Agreement_O>.CreateBinding(einstellungen.WebserviceURL), SapClient<Agreement_O>.CreateAddress(einstellungen.WebserviceURL, "Agreement_O"));
            _client.ClientCredentials.UserName.UserName = einstellungen.WebserviceUser;
            _client.ClientCredentials.UserName.Password = einstellungen.WebservicePassword;
        }

        public AgreementResponseComplexType Agreement_O(AgreementRequestComplexType request) => SapClient<Agreement_O>.Invoke(() => _client.Agreement_O(request));

        public void Close() => _client.Close();

        public void Dispose() => Close();
    }

    public class BackorderOverviewClient : SapClient<BackorderOverview.BackorderOverview_O>
    {
        public BackorderOverviewClient(EinstellungenPoco einstellungen) : base(einstellungen, "BackorderOverview_O") { }

        public BackorderOverview.ct_BackorderOverviewResponse_V1 BackorderOverview_O(BackorderOverview.ct_BackorderOverviewRequest_V1 request)
            => Invoke(() => Channel.BackorderOverview_O(new BackorderOverview.BackorderOverview_ORequest(request)).BackorderOverviewResponse_V1);
    }

    public class BackorderCancelClient : SapClient<BackorderCancel.BackorderCancel_O>
    {
        public BackorderCancelClient(EinstellungenPoco einstellungen) : base(einstellungen, "BackorderCancel_O") { }

        public BackorderCancel.BackorderCancelResponse BackorderCancel_O(BackorderCancel.BackorderCancelRequest request)
            => Invoke(() => Channel.BackorderCancel_O(new BackorderCancel.BackorderCancel_ORequest { BackorderCancelRequest = request }).BackorderCancelResponse);
    }

    public class BatchRecallClient : SapClient<BatchRecall.BatchRecall_O>
    {
        public BatchRecallClient(EinstellungenPoco einstellungen) : base(einstellungen, "BatchRecall_O") { }

        public BatchRecall.BatchRecallReponse BatchRecall_O(BatchRecall.BatchRecallRequest request)
            => Invoke(() => Channel.BatchRecall_O(new BatchRecall.BatchRecall_ORequest { BatchRecallRequest = request }).BatchRecallResponse);
    }

    public class ArchiveDocDownloadClient : SapClient<ArchiveDocDownload.ArchiveDocDownload_O>
    {
        public ArchiveDocDownloadClient(EinstellungenPoco einstellungen) : base(einstellungen, "ArchiveDocDownload_O") { }

        public ArchiveDocDownload.ct_ArchiveDocDownloadResponse_V1 ArchiveDocDownload_O(ArchiveDocDownload.ct_ArchiveDocDownloadRequest_V1 request)
            => Invoke(() => Channel.ArchiveDocDownload_O(new ArchiveDocDownload.ArchiveDocDownload_ORequest { ArchiveDocDownloadRequest_V1 = request }).ArchiveDocDownloadResponse_V1);
    }

    public class DeliveryOverviewClient : SapClient<DeliveryOverview.DeliveryOverview_O>
    {
        public DeliveryOverviewClient(EinstellungenPoco einstellungen) : base(einstellungen, "DeliveryOverview_O") { }

        public DeliveryOverview.ct_DeliveryOverviewResponse_V1 DeliveryOverview_O(DeliveryOverview.ct_DeliveryOverviewRequest_V1 request)
            => Invoke(() => Channel.DeliveryOverview_O(new DeliveryOverview.DeliveryOverview_ORequest { DeliveryOverviewRequest_V1 = request }).DeliveryOverviewResponse_V1);
    }

    public class DeliveryDetailClient : SapClient<JALRINIX.Dataservice.Modules.SAP.DeliveryDetail.DeliveryDetail_O>
    {
        public DeliveryDetailClient(EinstellungenPoco einstellungen) : base(einstellungen, "DeliveryDetail_O") { }

        public JALRINIX.Dataservice.Modules.SAP.DeliveryDetail.ct_DeliveryDetailResponse_V1 DeliveryDetail_O(JALRINIX.Dataservice.Modules.SAP.DeliveryDetail.ct_DeliveryDetailRequest_V1 request)
            => Invoke(() => Channel.DeliveryDetail_O(new JALRINIX.Dataservice.Modules.SAP.DeliveryDetail.DeliveryDetail_ORequest { DeliveryDetailRequest_V1 = request }).DeliveryDetailResponse_V1);
    }

    public class InvoiceOverviewClient : SapClient<InvoiceOverview.InvoiceOverview_O>
    {
        public InvoiceOverviewClient(EinstellungenPoco einstellungen) : base(einstellungen, "InvoiceOverview_O") { }

        public InvoiceOverview.ct_InvoiceOverviewResponse_V1 InvoiceOverview_O(InvoiceOverview.ct_InvoiceOverviewRequest_V1 request)
            => Invoke(() => Channel.InvoiceOverview_O(new InvoiceOverview.InvoiceOverview_ORequest { InvoiceOverviewRequest_V1 = request }).InvoiceOverviewResponse_V1);
    }

    public class InvoiceDetailClient : SapClient<InvoiceDetail.InvoiceDetail_O>
    {
        public InvoiceDetailClient(EinstellungenPoco einstellungen) : base(einstellungen, "InvoiceDetail_O") { }

        public InvoiceDetail.ct_InvoiceDetailResponse_V2 InvoiceDetail_O(InvoiceDetail.ct_InvoiceDetailRequest_V2 request)
            => Invoke(() => Channel.InvoiceDetail_O(new InvoiceDetail.InvoiceDetail_ORequest { InvoiceDetailRequest_V2 = request }).InvoiceDetailResponse_V2);
    }
}
