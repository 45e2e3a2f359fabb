# Stand-in for the download site (a server that can't be had here): HTTPS on 127.0.0.1:PORT with a
# self-signed certificate for localhost (WORK/cert.pem), serving /downloads/telnotro-cliente-pc-v2.zip,
# built at start from the stand-in client plus a filler that clears the program's 20,000,000-byte minimum.
# Usage: python3 site.py PORT CLIENT_EXE WORK
import functools, http.server, os, ssl, subprocess, sys, zipfile

port, client, work = int(sys.argv[1]), sys.argv[2], sys.argv[3]
os.makedirs(os.path.join(work, "www", "downloads"), exist_ok=True)
cert, key = os.path.join(work, "cert.pem"), os.path.join(work, "key.pem")
subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "1", "-subj", "/CN=localhost",
                "-addext", "subjectAltName=DNS:localhost", "-keyout", key, "-out", cert], check=True, capture_output=True)
with zipfile.ZipFile(os.path.join(work, "www", "downloads", "telnotro-cliente-pc-v2.zip"), "w") as z:
    z.write(client, "Cliente/CarbonPlayerBeta.exe")
    z.writestr("Cliente/filler.bin", bytes(20000000))
ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
ctx.load_cert_chain(cert, key)
httpd = http.server.ThreadingHTTPServer(("127.0.0.1", port), functools.partial(http.server.SimpleHTTPRequestHandler, directory=os.path.join(work, "www")))
httpd.socket = ctx.wrap_socket(httpd.socket, server_side=True)
httpd.serve_forever()
