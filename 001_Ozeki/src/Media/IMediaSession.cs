/*
 * Media session contract that holds the local and remote media descriptions and their channels
 * through an offer and answer exchange. Local offers and modifications, remote answers, and remote
 * offers with their accepted channels each have their own entry point. Hold, unhold and closing
 * act on the whole session. Queries by media type return a channel or tell whether media can be
 * sent or received.
 */
using Ozeki.Network;
using System;
using System.Collections.Generic;

namespace Ozeki.Media
{
  public interface IMediaSession
  {
    MediaDescription LocalMediaDescription { get; }

    MediaDescription RemoteMediaDescription { get; set; }

    IMediaStrategy MediaStrategy { get; }

    event EventHandler<MediaDataReceivedEventArgs> MediaDataReceived;

    event EventHandler<MediaChannelCreatedEventArgs> MediaChannelCreated;

    event EventHandler<MediaDescriptionChangeEventArgs> MediaDescriptionChanged;

    IMediaChannel GetMediaChannel(MediaType mediaType);

    bool CanSendMedia(MediaType mediaType);

    bool CanReceiveMedia(MediaType mediaType);

    IEnumerable<MediaType> GetRemoteMediaTypes();

    void LocalOffer(
      string localAddress,
      IEnumerable<MediaType> mediaTypes,
      MediaProtocol mediaProtocol,
      INatConfiguration natConfig);

    bool LocalModify(
      string localAddress,
      IEnumerable<MediaType> mediaTypes,
      MediaProtocol mediaProtocol,
      INatConfiguration natConfig);

    void LocalOfferHold();

    void LocalOfferUnhold();

    void RemoteAnswerReceived(MediaDescription responseMD);

    void RemoteOfferReceived(
      MediaDescription mediaOffer,
      string localAddress,
      INatConfiguration natConfig);

    void RemoteOfferSetAcceptedChannels(List<MediaType> acceptedChannels);

    void CloseMediaChannels();

    /// <summary>
    /// Marked obsolete, so every call to it compiles with a warning.
    /// </summary>
    [Obsolete("Refactor: media atalakitas utan mar nem kell")]
    bool SetChannelConfig(CodecMediaType mediaType, MediaChannelConfig config);
  }
}
