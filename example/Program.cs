/*
 * The example's start: plays the host's part on the console.
 */
using WinterLodge.Example;

Host.Start();
